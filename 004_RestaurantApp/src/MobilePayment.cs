/*
 * Drives one mobile payment against a remote service through form-encoded POSTs to a single script
 * path. The constructor fixes the document details and timestamps, and GetPostData turns them into
 * the shared form fields. A SEQR payment runs in two steps: GetSEQRPaymentURL stores the service's
 * document id, then GetSEQRPaymentConfirmation sends it back. An MBWAY payment does both steps in
 * one call. A confirmation request ends by setting PaymentStatus and raising PaymentCompleted,
 * which is how the outcome reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace RestaurantApp
{
    public class MobilePayment
    {
        public enum PaymentStatusEnum
        {
            OK = 1,
            NOK = 2
        }

        /// <summary>
        /// These fields are sent with every payment request. currencyID is set to 1 in the
        /// constructor, and both timestamps come from construction time, so repeated requests on
        /// one instance send the same stamps.
        /// </summary>
        protected int currencyID;
        protected DateTime transactionTimeStamp;
        protected DateTime documentTimeStamp;
        private string localStoreID;
        private long localDocumentID;
        private decimal documentTotal;
        private string documentType;
        private string payMethodCode;
        private int lcount;
        private string status;

        /// <summary>
        /// Client bound to the service base address, which comes from an environment variable when
        /// it is set and from a built-in default otherwise.
        /// </summary>
        private HTTPUtils http;
        private static string baseAddress = Environment.GetEnvironmentVariable("GALVAFEN_MOBILEPAYMENT_URL") ?? "https://pp.mps.vellelix.example/";
        /// <summary>
        /// Document id assigned by the service. It stays 0 until a payment request succeeds, and it
        /// is the only thing a confirmation request sends besides its method.
        /// </summary>
        private long MPSDocumentId;
        /// <summary>
        /// Raised with a null sender and empty arguments; read PaymentStatus in the handler to
        /// learn the result.
        /// </summary>
        public event EventHandler PaymentCompleted;
        public MobilePayment.PaymentStatusEnum PaymentStatus { get; private set; }


        public MobilePayment(string localStoreID, long localDocumentID, decimal documentTotal, string documentType, string payMethodCode, int lcount, string status)
        {
            http = new HTTPUtils(baseAddress);
            transactionTimeStamp = DateTime.Now;
            documentTimeStamp = DateTime.Now;
            currencyID = 1;

            this.localStoreID = localStoreID;
            this.localDocumentID = localDocumentID;
            this.documentTotal = documentTotal;
            this.documentType = documentType;
            this.payMethodCode = payMethodCode;
            this.lcount = lcount;
            this.status = status;
        }

        /// <summary>
        /// Builds the form fields shared by payment requests, with the service method name first.
        /// </summary>
        public List<KeyValuePair<string, string>> GetPostData(string method)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("method", method));
            parameters.Add(new KeyValuePair<string, string>("backURL", "pt.elrilor.restaurantapp"));
            parameters.Add(new KeyValuePair<string, string>("payment_notification_url", "13"));
            parameters.Add(new KeyValuePair<string, string>("localStoreID", localStoreID));
            parameters.Add(new KeyValuePair<string, string>("localDocumentID", localDocumentID.ToString()));
            // Decimal text follows the current culture, so a comma separator is replaced: 12,50 is
            // sent as 12.50.
            parameters.Add(new KeyValuePair<string, string>("documentTotal", documentTotal.ToString().Replace(',', '.')));
            parameters.Add(new KeyValuePair<string, string>("documentType", documentType));
            parameters.Add(new KeyValuePair<string, string>("payMethodCode", payMethodCode));
            parameters.Add(new KeyValuePair<string, string>("lcount", lcount.ToString()));
            parameters.Add(new KeyValuePair<string, string>("status", status));
            parameters.Add(new KeyValuePair<string, string>("currencyID", currencyID.ToString()));

            parameters.Add(new KeyValuePair<string, string>("transactionTimeStamp", transactionTimeStamp.ToString("yyyy-MM-dd:THH:mm:ss")));
            parameters.Add(new KeyValuePair<string, string>("documentTimeStamp", documentTimeStamp.ToString("yyyy-MM-dd:THH:mm:ss")));

            return parameters;
        }

        /// <summary>
        /// Blocking call. Asks the service for the SEQR page of this payment and keeps its document
        /// for GetSEQRPaymentConfirmation; "" when the request fails.
        /// </summary>
        public string GetSEQRPaymentURL()
        {
            HttpContent content = new FormUrlEncodedContent(GetPostData("getSEQRPaymentURL"));

            try
            {
                string htmlResponse = http.postRestResponse("RestServer/index.php", content, false);
                // Only a reply starting with a newline and "get" counts; Substring(4) strips those
                // four characters so the rest parses as JSON holding documentId and url.
                if (htmlResponse.StartsWith("\nget"))
                {
                    var result = JObject.Parse(htmlResponse.Substring(4));
                    MPSDocumentId = (long)result["documentId"];
                    return (string)result["url"];
                }
            }
            catch (Exception ex)
            {

            }
            return "";
        }


        /// <summary>
        /// Blocking call. When the payment is not sent, PaymentCompleted is raised with NOK.
        /// </summary>
        public void sendMBWAYPayment(string phoneNumber)
        {
            string htmlResponse = null;
            var parameters = GetPostData("sendPaymentMBWAY");
            // The phone number goes as one more form field after the shared ones.
            parameters.Add(new KeyValuePair<string, string>("$phone", phoneNumber));
            HttpContent content = new FormUrlEncodedContent(parameters);

            string path = "RestServer/index.php";

            try
            {
                htmlResponse = http.postRestResponse(path, content, false);
                if (htmlResponse.StartsWith("\nget"))
                {
                    htmlResponse = htmlResponse.Substring(4);
                    var result = JObject.Parse(htmlResponse);
                    MPSDocumentId = (long)result["documentId"];
                    // Confirmation is requested straight away on the same call, so this method
                    // blocks until both round trips finish and PaymentCompleted has been raised.
                    GetPaymentConfirmation("getPaymentConfirmationMBWAY");
                    return;
                }
            }
            catch (Exception ex)
            {

            }
            PaymentStatus = PaymentStatusEnum.NOK;
            OnPaymentCompleted(EventArgs.Empty);
        }

        public void GetSEQRPaymentConfirmation()
        {
            GetPaymentConfirmation("getSEQRPaymentConfirmation");
        }

        /// <summary>
        /// Posts only the method and MPSDocumentId, so it needs a successful payment request first;
        /// a JSON result of 1 maps to OK and 2 to NOK.
        /// </summary>
        private void GetPaymentConfirmation(string method)
        {
            string htmlResponse = null;
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("method", method));
            parameters.Add(new KeyValuePair<string, string>("documentId", MPSDocumentId.ToString()));
            HttpContent content = new FormUrlEncodedContent(parameters);

            string path = "RestServer/index.php";

            try
            {
                htmlResponse = http.postRestResponse(path, content, false);
                if (htmlResponse.StartsWith("\nget"))
                {
                    htmlResponse = htmlResponse.Substring(4);
                    var result = JObject.Parse(htmlResponse);
                    int intPaymentStatus = (int)PaymentStatusEnum.NOK;
                    int.TryParse(result["result"].ToString(), out intPaymentStatus);
                    PaymentStatus = (PaymentStatusEnum)intPaymentStatus;
                    OnPaymentCompleted(EventArgs.Empty);
                    return;
                }
            }
            catch (Exception ex)
            {

            }

            // A confirmation that fails or cannot be read completes as not paid.
            PaymentStatus = PaymentStatusEnum.NOK;
            OnPaymentCompleted(EventArgs.Empty);
        }

        /// <summary>
        /// Invokes handlers synchronously on the calling thread; with no subscribers the outcome is
        /// kept only in PaymentStatus.
        /// </summary>
        internal void OnPaymentCompleted(EventArgs eventArgs)
        {
            if (PaymentCompleted != null)
                PaymentCompleted(null, eventArgs);
        }
    }

}
