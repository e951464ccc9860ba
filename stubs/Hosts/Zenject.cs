// Stand-in for Zenject: the two lifecycle interfaces that the module implements.
namespace Zenject
{
    public interface IInitializable
    {
        void Initialize();
    }

    public interface ITickable
    {
        void Tick();
    }
}
