// Stand-in for the Helpshift support SDK (Helpshift): the game only holds a field of this type and
// opens its FAQ in the browser instead, so nothing is called on it.
namespace Helpshift
{
    public class HelpshiftSdk
    {
    }
}
