namespace RetroLibrary
{
    // Named by the Manager's using directives; it has no members of its own.
    public class clsComboBoxes
    {
    }
}
