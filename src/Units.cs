/*
 * Defines the two weight units, kilograms and grams, as an enum.
 */
using System.Windows.Forms;

namespace ScalesView
{
    public enum Units
    {
        Kilogramm,
        Gramm
    }   
}
