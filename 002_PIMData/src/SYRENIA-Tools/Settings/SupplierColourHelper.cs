/*
 * Splits a supplier colour text into a number and a name at its first space or underscore, and the
 * result value reports which parts were found. A part counts as a number when long.TryParse
 * accepts it, and the part before the separator is tested first. When neither part is numeric but
 * both are present, the first part still goes into number. So number is not guaranteed to hold
 * digits; only the result value tells what was found.
 */
using System;

namespace de.BrileTia.PIM.Data
{
    public static class SupplierColourHelper
    {
        public static SupplierColourSplitResult SplitColourString(string str, out string number, out string name){
            if(string.IsNullOrEmpty(str))
            {
                number = null;
                name = null;
                return SupplierColourSplitResult.Failed;
            }
            // Only the first separator splits. "12 Dark Blue" gives number "12" and name "Dark
            // Blue". "Dark Blue 12" splits into "Dark" and "Blue 12", and neither part is numeric.
            int splitIndex = str.IndexOfAny(new[] { ' ', '_' });
            if(splitIndex >= 0)
            {
                var firstPart = str.Substring(0, splitIndex);
                var secondPart = str.Substring(splitIndex + 1);
                if(long.TryParse(firstPart, out _))
                {
                    number = firstPart;
                    if(!string.IsNullOrWhiteSpace(secondPart))
                    {
                        name = secondPart;
                        return SupplierColourSplitResult.Both;
                    }
                    else
                    {
                        name = null;
                        return SupplierColourSplitResult.Number;
                    }
                }
                else if(long.TryParse(secondPart, out _)) 
                {
                    // A trailing number also yields Both, so "Red_123" gives number "123" and name
                    // "Red".
                    number = secondPart;
                    if(!string.IsNullOrWhiteSpace(firstPart))
                    {
                        name = firstPart;
                        return SupplierColourSplitResult.Both;
                    }
                    else
                    {
                        name = null;
                        return SupplierColourSplitResult.Number;
                    }
                }
                else
                {
                    // Whitespace-only parts count as absent. " Red" yields Name with "Red", and "
                    // " yields Failed.
                    var hasFirstPart = !string.IsNullOrWhiteSpace(firstPart);
                    var hasSecondPart = !string.IsNullOrWhiteSpace(secondPart);
                    if(hasFirstPart && hasSecondPart)
                    {
                        number = firstPart;
                        name = secondPart;
                        return SupplierColourSplitResult.Both;
                    }
                    else if(hasFirstPart)
                    {
                        number = null;
                        name = firstPart;
                        return SupplierColourSplitResult.Name;
                    }
                    else if(hasSecondPart)
                    {
                        number = null;
                        name = secondPart;
                        return SupplierColourSplitResult.Name;
                    }
                    else
                    {
                        number = null;
                        name = null;
                        return SupplierColourSplitResult.Failed;
                    }
                }
            }
            else if(long.TryParse(str, out _))
            {
                // Without a separator the whole text is either a number or a name, so "123" gives
                // Number.
                number = str;
                name = null;
                return SupplierColourSplitResult.Number;
            }
            else if(!string.IsNullOrWhiteSpace(str))
            {
                number = null;
                name = str;
                return SupplierColourSplitResult.Name;
            }
            else
            {
                number = null;
                name = null;
                return SupplierColourSplitResult.Failed;
            }
        }
    }
}
