using System;

namespace CatCafe
{
    /// <summary>
    /// Marks a field as shown but not editable in the editor; it changes nothing at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EditorReadOnlyAttribute : Attribute
    {
    }
}
