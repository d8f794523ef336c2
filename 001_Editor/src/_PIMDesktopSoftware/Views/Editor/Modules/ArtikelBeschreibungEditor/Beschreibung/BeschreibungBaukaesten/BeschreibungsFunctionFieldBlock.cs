/*
 * Description block whose text comes from a supplied callback. The constructor stores the delegate
 * and its parameter list, and GetString passes the article, that list and the landID to the
 * callback.
 */
using de.BrileTia.PIM.Objects;
using System.Collections.Generic;

namespace de.BrileTia.PIM.Editor.Beschreibung
{
    class BeschreibungsFunctionFieldBlock : BeschreibungsBlockBase
    {
        public delegate string Callback(Artikel artikel, List<string> parameter, long? landID);

        private readonly Callback func;
        /// <summary>
        /// The same list instance is passed on every call, so any change the callback makes to it
        /// carries over to later calls.
        /// </summary>
        private readonly List<string> param;

        public BeschreibungsFunctionFieldBlock(Callback func, List<string> param)
        {
            this.func = func;
            this.param = param;
        }

        public override string GetString(Artikel art, long? landID) => func(art, param, landID);
    }
}
