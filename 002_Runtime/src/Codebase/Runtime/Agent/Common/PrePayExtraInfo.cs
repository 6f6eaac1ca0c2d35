/*
 * A plain data holder with one public mutable string field, ProductId, and no behaviour.
 */
namespace CoreKit.Agent
{
    public class PrePayExtraInfo
    {
        public string ProductId;
    }
}
