/*
 * Contract with two start-up steps: set up the app version, and the app.
 */
namespace ElvaTo.Core
{
    public interface IAppInitializer
    {
        void InitializeAppVersion();
        void InitializeApp();
    }
}
