// Replaces part of the missing P1Infrastructure.Utils library: the program-wide shutdown hooks.
// Terminate raises OnBeginTerminate, then OnTerminate.
namespace P1Infrastructure.Utils;

public static class Termination
{
    public static event Action OnBeginTerminate;
    public static event Action OnTerminate;

    public static void Terminate()
    {
        OnBeginTerminate?.Invoke();
        OnTerminate?.Invoke();
    }
}
