namespace SylaTra
{
    internal class ConnectionDataPooperNotUsed
    {
        internal string? name, email, pass;
    }
}
