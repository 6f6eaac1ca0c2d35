/*
 * Result holding GiftInfo on success or ExchangeGiftCodeError on failure.
 */
namespace BraroNia.Services.Core
{
    public class ExchangeGiftCodeResult: Result<GiftInfo, ExchangeGiftCodeError>
    {
    }
}
