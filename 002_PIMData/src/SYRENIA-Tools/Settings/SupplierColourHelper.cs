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
            int splitIndex = str.IndexOfAny(new[] { ' ', '_' });
            if(splitIndex >= 0)
            {
                var str1 = str.Substring(0, splitIndex);
                var str2 = str.Substring(splitIndex + 1);
                if(long.TryParse(str1, out _))
                {
                    number = str1;
                    if(!string.IsNullOrWhiteSpace(str2))
                    {
                        name = str2;
                        return SupplierColourSplitResult.Both;
                    }
                    else
                    {
                        name = null;
                        return SupplierColourSplitResult.Number;
                    }
                }
                else if(long.TryParse(str2, out _)) 
                {
                    number = str2;
                    if(!string.IsNullOrWhiteSpace(str1))
                    {
                        name = str1;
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
                    var b1 = !string.IsNullOrWhiteSpace(str1);
                    var b2 = !string.IsNullOrWhiteSpace(str2);
                    if(b1 && b2)
                    {
                        number = str1;
                        name = str2;
                        return SupplierColourSplitResult.Both;
                    }
                    else if(b1)
                    {
                        number = null;
                        name = str1;
                        return SupplierColourSplitResult.Name;
                    }
                    else if(b2)
                    {
                        number = null;
                        name = str2;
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
