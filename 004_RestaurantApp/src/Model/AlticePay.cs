/*
 * Registers and removes payment cards through the client API and mirrors each change through the
 * manager's SaveCard and DeleteCard. AddCard posts the card details as JSON, saves the returned
 * token and last four digits as a CreditCard, and reports the outcome as a code and message
 * instead of throwing. DeleteCard removes the card remotely by its token first, and only then
 * calls the manager's delete.
 */
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace RestaurantApp.Model
{ 
    /// <summary>
    /// Lowercase property names become the JSON keys, as Utils.Serialize writes them from this type
    /// without a data contract.
    /// </summary>
    public class NewCard
    {
        public string number { get; set; }
        public string name { get; set; }
        public string vcode { get; set; }
        public string valdate { get; set; }
        public string mode { get; set; }
    }

    public class AlticePayNewCardResponse
    {
        public int code { get; set; }
        public string message { get; set; }
    }

    public static class AlticePay
    {
        public static AlticePayNewCardResponse AddCard(Manager manager, string number, string name, string vcode, int year, int month, long storeId, string cardDescription = "")
        {
            try
            {
                // valdate is the month and year joined by a slash with no padding, so month 3
                // gives "3/" followed by the year as passed.
                var postObj = new NewCard()
                {
                    mode = "USER",
                    name = name,
                    number = number,
                    vcode = vcode,
                    valdate = month + "/" + year
                };

                HttpContent content = new StringContent(Utils.Serialize(postObj), System.Text.Encoding.UTF8, "application/json");

                var ret = manager.http.postRestResponse("api/client/AlticePayRegisterCard", content, false);

                if (!string.IsNullOrEmpty(ret))
                {
                    var result = JObject.Parse(ret);

                    // The card token is kept in CustomerId, the field DeleteCard later sends back.
                    // ExpireDate is the first day of the month after expiry, so month 12 rolls
                    // over into January of the next year.
                    var newCard = new CreditCard()
                    {
                        StoreId = storeId,
                        Description = cardDescription,
                        CustomerId = result["token"].ToString(),
                        SourceId = null,
                        ExpireDate = new DateTime(year, month, 1).AddMonths(1),
                        ShortCardNumber = result["last4"].ToString()

                    };
                    manager.SaveCard(newCard, null);

                    return new AlticePayNewCardResponse()
                    {
                        code = 0,
                        message = "OK"
                    };
                }
            }
            catch (HTTPException ex)
            {
                // A 404 with a body carries the service's own code and message. If that body
                // cannot be parsed, or the error has another HTTP status, the method falls through
                // to the unknown-error result.
                if (ex.Code == System.Net.HttpStatusCode.NotFound && !string.IsNullOrEmpty(ex.MessageException))
                {
                    try
                    {
                        var result = JObject.Parse(ex.MessageException);
                        int code = int.Parse(result["code"].ToString());
                        return new AlticePayNewCardResponse()
                        {
                            code = code,
                            message = result["message"]?.ToString()
                        };
                    }
                    catch
                    { }
                }
            }
            catch (Exception ex)
            {
                // Any other failure, such as a missing token in the reply or a year and month that
                // DateTime rejects, is reported as -1 with the exception text.
                return new AlticePayNewCardResponse()
                {
                    code = -1,
                    message = ex.Message
                };

            }
            return new AlticePayNewCardResponse()
            {
                code = -1,
                message = "Unknown error"
            };
        }


        public static bool DeleteCard(Manager manager, CreditCard card, long storeID)
        {
            try
            {
                if (card == null)
                    return false;

                HttpContent content = new StringContent("", System.Text.Encoding.UTF8, "application/json");
                // Success is the reply's code 0.
                if ((int)JObject.Parse(manager.http.postRestResponse($"api/client/AlticePayDeleteCard?alticePayCardToken={card.CustomerId}", content, false))["code"] == 0)
                {
                    manager.DeleteCard(card, storeID);
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
    }
}
