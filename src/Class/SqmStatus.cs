/*
 * Lists the states a session can be in: disconnected, timed out, connected.
 */
namespace Day2Checking.Class
{
    public enum SqmStatus
    {
        Disconnected,
        SessionTimeout,
        Connected
    }
}
