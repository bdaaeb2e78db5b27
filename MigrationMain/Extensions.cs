/*
 * Adds a recursive check that reports whether any descendant of a control has error text in the
 * given ErrorProvider.
 */
using System.Windows.Forms;

namespace MigrationMain
{
    public static class Extensions
    {
        public static bool IsValid(this Control control, ErrorProvider errorProvider)
        {
            bool valid = true;
            foreach (Control childControl in control.Controls)
            {
                // Recursing first means an error in a nested child ends the loop before later
                // siblings are visited.
                valid &= childControl.IsValid(errorProvider);

                if (!string.IsNullOrEmpty(errorProvider.GetError(childControl)))
                {
                    valid = false;
                }

                if (!valid)
                {
                    break;
                }
            }
            return valid;
        }
    }
}
