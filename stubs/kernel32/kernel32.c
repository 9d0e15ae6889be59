/* Stand-in for the kernel32 console calls of src/Program.cs, which do not exist off Windows.
 * Here there is no console to attach and no handle to swap: the process already writes to the
 * terminal, file or pipe it was started with, so every call leaves the standard streams alone. */
#include <stdint.h>

#define INVALID_HANDLE_VALUE ((intptr_t) -1)

int AttachConsole(uint32_t process_id)
{
    return 0;
}

int FreeConsole(void)
{
    return 1;
}

intptr_t GetStdHandle(uint32_t std_handle)
{
    return INVALID_HANDLE_VALUE;
}

int SetStdHandle(uint32_t std_handle, intptr_t handle)
{
    return 1;
}

int DuplicateHandle(intptr_t source_process, intptr_t source_handle, intptr_t target_process,
                    intptr_t *target_handle, uint32_t desired_access, int inherit_handle, uint32_t options)
{
    *target_handle = INVALID_HANDLE_VALUE;
    return 0;
}

int GetFileInformationByHandle(intptr_t file, void *file_information)
{
    return 0;
}
