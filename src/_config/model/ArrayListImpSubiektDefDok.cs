/*
 * Another empty ArrayList subclass with no members of its own.
 */
using System.Collections;

namespace PriveTec.ImportSubiekt._config.model
{
    public class ArrayListImpSubiektDefDok : ArrayList
    {
    }
}
