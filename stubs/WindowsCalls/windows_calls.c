/*
 * Stand-in for the Windows DLLs that AdminOperationsService calls, not Windows itself: built into
 * libfmifs.so, libShell32.so and libkernel32.so beside the helper, which Mono loads for
 * DllImport("fmifs.dll"), DllImport("Shell32.dll") and DllImport("kernel32.dll").
 */
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

typedef int (*FormatCallback)(int command, int subAction, void *action);

enum { PROGRESS = 0x00, INCOMPATIBLE_FILE_SYSTEM = 0x03, DONE = 0x0B, BAD_LABEL = 0x0C };

/* Touches nothing: answers through the callback as a format of the drive would. DONE carries a
 * BOOLEAN, false when clusters of unitSize bytes can't be laid out (not 0, or not a power of two
 * of at least 512). */
void FormatEx(const char *driveRoot, int formatType, const char *fileSystem, const char *label,
	int force, int unitSize, FormatCallback callback)
{
	int fat = strcasecmp(fileSystem, "FAT") == 0 || strcasecmp(fileSystem, "FAT32") == 0;
	int percent = 100;
	unsigned char success = unitSize == 0 || (unitSize >= 512 && (unitSize & (unitSize - 1)) == 0);

	if (!fat && strcasecmp(fileSystem, "exFAT") != 0 && strcasecmp(fileSystem, "NTFS") != 0)
		callback(INCOMPATIBLE_FILE_SYSTEM, 0, NULL);
	else if (fat && label != NULL && strlen(label) > 11)
		callback(BAD_LABEL, 0, NULL);
	else {
		callback(PROGRESS, 0, &percent);
		callback(DONE, success, &success);
	}
}

int SHChangeNotify(int eventId, int flags, void *item1, void *item2)
{
	return 0;
}

/* The mount point without its trailing backslash. */
static void mount_path(const char *mountPoint, char *path, size_t size)
{
	size_t length;

	snprintf(path, size, "%s", mountPoint);
	length = strlen(path);
	if (length > 0 && path[length - 1] == '\\')
		path[length - 1] = '\0';
}

/* Makes the mount point a symbolic link to the volume name; 0 when it fails. */
int SetVolumeMountPoint(const char *mountPoint, const char *volumeName)
{
	char path[4096];

	mount_path(mountPoint, path, sizeof path);
	return symlink(volumeName, path) == 0;
}

/* Removes a mount point made by SetVolumeMountPoint; 0 when it fails. */
int DeleteVolumeMountPoint(const char *mountPoint)
{
	char path[4096];
	struct stat status;

	mount_path(mountPoint, path, sizeof path);
	return lstat(path, &status) == 0 && S_ISLNK(status.st_mode) && unlink(path) == 0;
}
