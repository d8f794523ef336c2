/*
 * Sort proxy that makes Merkmal assignments sortable by column name: each key maps to a function
 * that looks up the Merkmal of one type in the current list view model. The view model is not
 * stored; it is fetched through the delegate passed to the constructor. The key dictionary is
 * built on the first GetProperties call and then reused, while its lambdas still read the view
 * model each time they run.
 */
using System;
using System.Collections.Generic;
using de.BrileTia.PIM.Editor.Stammdaten;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;

namespace de.BrileTia.PIM.Editor
{
    internal class MerkmalSortProxy<T, U> : SortProxyBase
        where T:HasMerkmalBase, new()
        where U : de.BrileTia.PIM.Objects.IDObject
    {
        private readonly Func<ArtikelMerkmalMerkmalListEditViewModel<T, U>> getMerkmaleViewModel;
        private Dictionary<string, Func<object>> propInstance;

        public MerkmalSortProxy(Func<ArtikelMerkmalMerkmalListEditViewModel<T, U>> getMerkmaleViewModel)
        {
            this.getMerkmaleViewModel = getMerkmaleViewModel;
        }

        /// <summary>
        /// Each access calls the delegate again, so a replaced view model is picked up without
        /// rebuilding the proxy.
        /// </summary>
        public ArtikelMerkmalMerkmalListEditViewModel<T, U> MerkmaleViewModel
        {
            get
            {
                return getMerkmaleViewModel();
            }
        }

        protected override Dictionary<string, Func<object>> GetProperties()
        {
            // Later calls return the cached dictionary.
            if(propInstance != null)
            {
                return propInstance;
            }
            propInstance = new Dictionary<string, Func<object>>()
            {
                { "HAUPTGRUPPE", () =>  GetMerkmal(Infoman.DBA.MERKMALTYPE.Hauptgruppe) },
                { "WARENGRUPPE", () => GetMerkmal(Infoman.DBA.MERKMALTYPE.Warengruppe) },
                { "MERKMAL3", () => GetMerkmal(Infoman.DBA.MERKMALTYPE.Merkmal3) },
                { "MERKMAL4", () => GetMerkmal(Infoman.DBA.MERKMALTYPE.Merkmal4) },
                { "MERKMAL5", () => GetMerkmal(Infoman.DBA.MERKMALTYPE.Merkmal5) },
                { "FARBE", () => GetMerkmal(Infoman.DBA.MERKMALTYPE.Farbe) },
                { "GROESSE", () => GetMerkmal(Infoman.DBA.MERKMALTYPE.Groesse) },
            };
            return propInstance;
        }

        private object GetMerkmal(Infoman.DBA.MERKMALTYPE type)
        {
            return MerkmaleViewModel.FindMerkmalByType(type);
        }

    }
}
