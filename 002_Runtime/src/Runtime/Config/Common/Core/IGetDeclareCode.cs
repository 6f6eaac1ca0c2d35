/*
 * Lets attributes report their requirements as one declaration string.
 */
namespace CoreKit.Config {
    public interface IGetDeclareCode {
        string GetDeclareCode();
    }
}
