/*
 * Lists the three modes that choose which shared landmark memory to open.
 */
namespace FenvoZa
{
    public enum AppMode
    {
        ChromaCam,
        Presenter,
        Sended
    }
}
