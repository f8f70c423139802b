/*
 * Holds a name, email and password as three nullable fields with no behaviour.
 */
namespace SylaTra
{
    internal class ConnectionDataNotUsed
    {
        internal string? name, email, pass;
    }
}
