/*
 * Stand-in for Windows' wintrust.dll, which can't be had here. WinVerifyTrust hands the file named
 * in the WINTRUST_DATA's file info to Debian's `osslsigncode verify` and trusts what it decides.
 * Built into libwintrust.dll.so by wintrust.targets, the name .NET probes for "wintrust.dll".
 */
#include <errno.h>
#include <iconv.h>
#include <stdint.h>
#include <stdlib.h>
#include <sys/wait.h>
#include <fcntl.h>
#include <unistd.h>

#define TRUST_E_FAIL 0x800B010Bu

typedef struct
{
	uint32_t cbStruct;
	const uint16_t *pcwszFilePath;
	void *hFile;
	void *pgKnownSubject;
} WINTRUST_FILE_INFO;

/* Only the members up to the file info are read. */
typedef struct
{
	uint32_t cbStruct;
	void *pPolicyCallbackData;
	void *pSIPClientData;
	uint32_t dwUIChoice;
	uint32_t fdwRevocationChecks;
	uint32_t dwUnionChoice;
	WINTRUST_FILE_INFO *pFile;
} WINTRUST_DATA;

/* UTF-16 to a newly allocated UTF-8 string, through glibc's iconv. */
static char *utf8(const uint16_t *s)
{
	size_t n = 0;
	while (s[n])
		n++;
	size_t inleft = n * 2, outleft = n * 3 + 1;
	char *in = (char *)s, *out = calloc(outleft, 1), *o = out;
	iconv_t cd = iconv_open("UTF-8", "UTF-16LE");
	if (!out || cd == (iconv_t)-1 || iconv(cd, &in, &inleft, &o, &outleft) == (size_t)-1)
	{
		free(out);
		out = NULL;
	}
	if (cd != (iconv_t)-1)
		iconv_close(cd);
	return out;
}

/* Runs `osslsigncode verify -in PATH` with its output silenced; nonzero when it accepts. */
static int osslsigncode_accepts(const char *path)
{
	pid_t pid = fork();
	if (pid == 0)
	{
		int devnull = open("/dev/null", O_WRONLY);
		dup2(devnull, STDOUT_FILENO);
		dup2(devnull, STDERR_FILENO);
		execlp("osslsigncode", "osslsigncode", "verify", "-in", path, (char *)NULL);
		_exit(127);
	}
	int status;
	return pid > 0 && waitpid(pid, &status, 0) == pid && WIFEXITED(status) && WEXITSTATUS(status) == 0;
}

uint32_t WinVerifyTrust(void *hwnd, const void *actionId, WINTRUST_DATA *data)
{
	char *path = utf8(data->pFile->pcwszFilePath);
	int accepted = path && osslsigncode_accepts(path);
	free(path);
	errno = accepted ? 0 : (int)TRUST_E_FAIL;
	return accepted ? 0 : TRUST_E_FAIL;
}
