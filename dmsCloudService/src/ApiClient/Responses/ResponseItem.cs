namespace dmsCloudService.ApiClient.Responses
{
    /// <summary>
    /// Result of a cloud call: success flag, the server's message on failure, and the item.
    /// </summary>
    public class ResponseItem<T>
    {
        public bool IsSuccessful { get; set; }
        public string Message { get; set; }
        public T Item { get; set; }
    }
}
