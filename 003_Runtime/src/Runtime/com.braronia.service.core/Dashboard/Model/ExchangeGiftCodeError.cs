/*
 * Error detail for a gift-code exchange: a message and a numeric status code.
 */
namespace BraroNia.Services.Core
{
    public class ExchangeGiftCodeError
    {
        public string Message;
        public int StatusCode;
    }
}
