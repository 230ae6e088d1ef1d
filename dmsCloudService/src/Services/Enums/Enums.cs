/*
 * Enums shared by the service responses: import status, error type and language.
 */
namespace dmsCloudService.Services.Enums
{
    public enum ImportStatus
    {
        /// <summary>
        /// As the first member, this is the default value of an ImportStatus.
        /// </summary>
        NotImported,
        InProgress,
        Completed,
        Failed,
        Cancelled
    }

    public enum ErrorResponseType
    {
        SystemError,
        ValidationError
    }

    public enum Language
    {
        English,
        Polish,
        German
    }
}
