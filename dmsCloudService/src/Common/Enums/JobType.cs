namespace dmsCloudService.Common.Enums
{
    /// <summary>
    /// Kinds of cloud jobs, by the way their data reached the cloud.
    /// </summary>
    public enum JobType
    {
        MultipleExport,
        GeneralExport,
        NewConnectionExport,
        FilesExport,
        TransformationExport,
        QueryExport
    }
}
