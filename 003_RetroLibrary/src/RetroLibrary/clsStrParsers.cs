namespace RetroLibrary
{
    // Named by the Manager's using directives; none of its members is called yet.
    public class clsStrParsers
    {
    }
}
