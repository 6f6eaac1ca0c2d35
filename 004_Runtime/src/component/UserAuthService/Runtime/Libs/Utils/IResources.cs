/*
 * Contract for loading a typed asset, which must be a reference type, from a resource path.
 */
namespace BraroNia.Services.Accounts.Utils
{
    public interface IResources
    {
        T Load<T>(string resPath) where T : class;
    }
}
