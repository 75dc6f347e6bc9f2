/*
 * Turns an item number into a letter label, and MEF shares one instance of it.
 */
using System.Text;
using System.ComponentModel.Composition;

namespace Daltetia.TuneDriveModule.Module.Providers
{
  [Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class EqTogglingIntToLetterProvider
  {
    const string letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

    public string ToLetter(int newItemNumber)
    {
      var remainder = newItemNumber % letters.Length;
      var quotient = newItemNumber - remainder;

      StringBuilder sb = new StringBuilder();

      // Appends one A for each full round of 26, then the letter for the remainder: 27 gives
      // quotient 26, so the result is "A" then "B", which is "AB", while 0 gives "A".
      for (int i = 0; i < (quotient / letters.Length); i++)
      {
        sb.Append("A");
      }

      sb.Append(letters[newItemNumber % letters.Length]);

      return sb.ToString();
    }
  }
}
