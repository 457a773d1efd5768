/*
 * Pairs an integer result status with a message, both public fields set by the constructor.
 */
namespace NetsuiteWebservice
{
    public class WebResultHTTPResponse
    {
        public int resultStatus;
        public string message;

        public WebResultHTTPResponse(int resultStatus, string message)
        {
            this.resultStatus = resultStatus;
            this.message = message;
        }
    }
}
