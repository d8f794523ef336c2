/*
 * On first read of SearchVariationBySettings, builds a collection holding one instance of every
 * SearchVariationBase type in this assembly that can be constructed without parameters. The
 * instances are sorted, and every later read returns that same collection.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.UI;
using de.BrileTia.PIM.Tools.Import.VariationSearch;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace de.BrileTia.PIM.Tools.Import
{
    internal class ImportSettings : NotifyBase
    {
        private ObservableCollection<SearchVariationBase> _SearchVariationBySettings;
        public ObservableCollection<SearchVariationBase> SearchVariationBySettings
        {
            get
            {
                if (_SearchVariationBySettings == null)
                {
                    var tmp = new List<SearchVariationBase>();

                    GetType()
                        .Assembly
                        .EnumerateAllTypes(type =>
                        {
                            // The callback returns true in every branch; types that do not fit are
                            // simply skipped.
                            if (!typeof(SearchVariationBase).IsAssignableFrom(type))
                                return true;

                            if (!type.CanBeConstructedWithoutParameters())
                                return true;

                            var v = type.CreateInstance<SearchVariationBase>();
                            tmp.Add(v);

                            return true;
                        });

                    // List.Sort uses the default comparer, so it throws InvalidOperationException
                    // unless the instances implement IComparable.
                    tmp.Sort();

                    _SearchVariationBySettings = new ObservableCollection<SearchVariationBase>(tmp);
                }

                return _SearchVariationBySettings;
            }
        }
    }
}
