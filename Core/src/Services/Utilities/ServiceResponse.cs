/*
 * Wraps a service result as a ResponseType status with an optional message; the generic form also
 * carries a typed payload. Each constructor sets only what it receives, leaving Message null and
 * ResponseContent at default(T). For ServiceResponse<string>, a call with a status and a string
 * picks the message constructor, because C# overload resolution prefers the non-generic parameter.
 * SaveTest's text therefore lands in Message.
 */
namespace Core.Services.Utilities
{
    public class ServiceResponse
    {
        public ResponseType ResponseType { get; set; }
        public string Message { get; set; }

        public ServiceResponse(ResponseType responseType)
        {
            this.ResponseType = responseType;
        }

        public ServiceResponse(ResponseType responseType, string message)
        {
            this.ResponseType = responseType;
            Message = message;
        }
    }

    public class ServiceResponse<T>
    {
        public ResponseType ResponseType { get; set; }
        public string Message { get; set; }
        public T ResponseContent { get; set; }

        public ServiceResponse(ResponseType responseType)
        {
            this.ResponseType = responseType;
        }

        public ServiceResponse(ResponseType responseType, string message)
        {
            this.ResponseType = responseType;
            Message = message;
        }

        public ServiceResponse(ResponseType responseType, T responseContent)
        {
            this.ResponseType = responseType;
            ResponseContent = responseContent;
        }

        public ServiceResponse(ResponseType responseType, string message, T responseContent)
        {
            this.ResponseType = responseType;
            Message = message;
            this.ResponseContent = responseContent;
        }
    }
}
