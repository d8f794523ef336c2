/*
 * Represents an article variation in selection lists, with a selection flag plus article and
 * supplier display texts that are not part of the variation row itself. GetBaseSelectCommand
 * builds the query whose aliased columns fill those four mapped properties. It sets only the
 * fields and the source, with no condition.
 */
using de.BrileTia.PIM.Objects;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder;

namespace de.BrileTia.PIM.Editor.Objects
{
    class AuswahlArtikelVariation : ArtikelVariation, ISelectableIDObject
    {
        private string _Artikelname;

        private string _ArtikelZusatztext;

        private bool _IsSelected;

        private string _LieferantKurztext;

        private string _LieferantName;

        [Mappable(Direction = MapDirection.RightObject)]
        public string Artikelname
        {
            get
            {
                return _Artikelname;
            }
            set
            {
                _Artikelname = value;
                RaisePropertyChanged("Artikelname");
            }
        }

        [Mappable(Direction = MapDirection.RightObject)]
        public string ArtikelZusatztext
        {
            get
            {
                return _ArtikelZusatztext;
            }
            set
            {
                _ArtikelZusatztext = value;
                RaisePropertyChanged("ArtikelZusatztext");
            }
        }

        /// <summary>
        /// Selection state for the UI; unlike the text properties, it carries no Mappable
        /// attribute.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                _IsSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        [Mappable(Direction = MapDirection.RightObject)]
        public string LieferantKurztext
        {
            get
            {
                return _LieferantKurztext;
            }
            set
            {
                _LieferantKurztext = value;
                RaisePropertyChanged("LieferantKurztext");
            }
        }

        [Mappable(Direction = MapDirection.RightObject)]
        public string LieferantName
        {
            get
            {
                return _LieferantName;
            }
            set
            {
                _LieferantName = value;
                RaisePropertyChanged("LieferantName");
            }
        }

        /// <summary>
        /// Returns a new builder on each call, with fields and source only; no Where or ordering is
        /// set here.
        /// </summary>
        internal static SelectBuilder GetBaseSelectCommand()
        {
            var command = new SelectBuilder();
            // Selects every column of the variation table, then the article name and extra text
            // and the supplier description and short code. Each of these is aliased to the
            // matching property name, e.g. Artikel.Name comes back as Artikelname.
            command.Fields = new FieldCollection
            {

                TableName.FromMappableObject<AuswahlArtikelVariation>(),
                Field.FromMappableObject<Artikel, AuswahlArtikelVariation>(nameof(Artikel.Name), nameof(Artikelname)),
                Field.FromMappableObject<Artikel, AuswahlArtikelVariation>(nameof(Artikel.Zusatztext), nameof(ArtikelZusatztext)),
                Field.FromMappableObject<Lieferant, AuswahlArtikelVariation>(nameof(Lieferant.Description), nameof(LieferantName)),
                Field.FromMappableObject<Lieferant, AuswahlArtikelVariation>(nameof(Lieferant.ShortCutIM32), nameof(LieferantKurztext))
            };
            // Variations are joined to their article through the mapped relation, then left-joined
            // to the supplier on Lieferant.ID = Artikel.LieferantID. An article without a matching
            // supplier therefore still yields rows, with null supplier texts.
            command.From = new JoinBuilder { Left = JoinBuilder.FromMappableRelation<ArtikelVariation, Artikel>(), Join = Join.Left, Right = TableName.FromMappableObject<Lieferant>(), On = FieldComparer.FromMappableObject<Lieferant, Artikel>(nameof(Lieferant.ID), Operator.Equal, nameof(Artikel.LieferantID)) };

            return command;
        }
    }
}
