/*
 * App lifetime control, restart and shutdown, plus a registry that stores and looks up services by
 * type.
 */
namespace Valnonia.Messaging.Core.Interfaces
{
    public interface IAppHost
    {
        void Restart();
        void ShutdownApp();
    }

    public interface IAppServiceRegistry
    {
        T GetService<T>() where T : class;
        void RegisterService<T>(T service) where T : class;
    }
}
