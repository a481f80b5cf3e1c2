/*
 * Carries an HTTP status code and a message for a failed request.
 */
namespace RestaurantApp
{
    using System;
    using System.Net;

    public class HTTPException : Exception
    {
        private string _message;
        public string MessageException
        {
            get { return _message; }
            set { _message = value; }
        }
        private HttpStatusCode _code;
        public HttpStatusCode Code
        {
            get { return _code; }
            set { _code = value; }
        }
        /// <summary>
        /// Calls the base constructor without a message, so Exception.Message keeps its default;
        /// read MessageException instead.
        /// </summary>
        public HTTPException(string message, HttpStatusCode code)
            : base()
        {
            this._message = message;
            this._code = code;
        }
    }
}
