/*
 * Holds one imported article row whose properties are filled column by column from a CSV line.
 * FieldMap is built once by reflection from the CSVColumn attributes and maps each line format and
 * column index to a writable property. SetValue looks up the property for a format and index,
 * converts the raw text to that property's type with lenient number rules, and writes it.
 * Properties without a CSVColumn attribute are still Mappable but are never filled by SetValue.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace de.BrileTia.PIM.Tools.Import
{
	[LSDescription("PIM")]
	class DataSet : MappableObject
    {
		/// <summary>
		/// Guards the one-time construction of _FieldMap.
		/// </summary>
		private static readonly object lockObj = new object();

		/// <summary>
		/// Null until the first FieldMap read; afterwards shared by all instances.
		/// </summary>
		private static Dictionary<LineFormat,Dictionary<int,PropertyInfo>> _FieldMap = null;
		public static Dictionary<LineFormat,Dictionary<int, PropertyInfo>> FieldMap
		{
			get
			{
				lock (lockObj)
				{
					if (_FieldMap == null)
                    {
						_FieldMap = new Dictionary<LineFormat, Dictionary<int, PropertyInfo>>();
						
						// Only public instance properties are scanned; a property with several
						// CSVColumn attributes is registered once per format it names.
						var props = typeof(DataSet).GetProperties(BindingFlags.Instance | BindingFlags.Public);

						foreach (PropertyInfo p in props)
						{
							var atts = p.GetCustomAttributes(typeof(CSVColumnAttribute));
							foreach (CSVColumnAttribute att in atts)
							{
								// Read-only or write-only properties are skipped silently, even
								// when they carry an attribute.
								if(p.CanRead && p.CanWrite)
                                {
									if (!_FieldMap.ContainsKey(att.Format))
										_FieldMap.Add(att.Format, new Dictionary<int, PropertyInfo>());
									var map = _FieldMap[att.Format];

									// Two properties claiming the same index in one format make
									// the first FieldMap read throw, with index and format in the
									// message.
									if (map.ContainsKey(att.Index))
										throw new Exception(String.Format("index {0} in '{1}' already defined!", att.Index, att.Format));
									else
										map.Add(att.Index, p);
								}
							}
						}
					}
					
				}
				return _FieldMap;
			}
		}





		/// <summary>
		/// No CSVColumn attribute: never in FieldMap, so SetValue leaves this unset.
		/// </summary>
		[Mappable]
		public string Abmessungen { get; set; }
		[Mappable]
		public string Alternativname { get; set; }
		/// <summary>
		/// In LS_ARTIKEL_DATEN_EXPORT every column from 0 to 54 maps to exactly one property below;
		/// in Workertool, columns 0, 1, 15, 18 and 19 have no property and are ignored.
		/// </summary>
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 53)]
		[Mappable]
		public string ArtikelErscheintImGruppenShop { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 52)]
		[Mappable]
		public string ArtikelErscheintImShop { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 25)]
		[Mappable]
		public string Artikelkennung { get; set; }
		/// <summary>
		/// Two attributes: filled from column 2 in one format and from column 4 in the other.
		/// </summary>
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 2)]
		[CSVColumn(LineFormat.Workertool, 4)]
		[Mappable]
		public string Artikelname { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 22)]
		[CSVColumn(LineFormat.Workertool, 5)]
		[Mappable]
		public string Artikelzusatztext { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 27)]
		[CSVColumn(LineFormat.Workertool, 20)]
		[Mappable]
		public string Auslaufdatum { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 26)]
		[Mappable]
		public string Auslaufkennung { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 49)]
		[Mappable]
		public string Beschreibung { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 50)]
		[Mappable]
		public string BesondereEigenschaften { get; set; }
		[Mappable]
		public string BilderLink { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 44)]
		[Mappable]
		public int? BreiteCM { get; set; }
		/// <summary>
		/// Nullable long: a blank cell becomes null rather than 0, and SetValue drops any text
		/// before a first '/' or '-'.
		/// </summary>
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 21)]
		[CSVColumn(LineFormat.Workertool, 14)]
		[Mappable]
		public long? EANGTIN { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 29)]
		[Mappable]
		public string EK2 { get; set; }

		/// <summary>
		/// Stored in cents. A cell like "12,99" takes the comma branch of SetValue: if
		/// ObjectExtension.ChangeType reads it as 12.99, the cast to long truncates it to 12.
		/// </summary>
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 28)]
		[CSVColumn(LineFormat.Workertool, 16)]
		[Mappable]
		public int EKCent { get; set; }
		/// <summary>
		/// Euro view of EKCent with no CSV column: 1999 cents reads as 19.99, and setting 12.5
		/// stores 1250 after rounding.
		/// </summary>
		[Mappable]
		public double EKEuro { get => EKCent/(double)100; set => EKCent = (int)Math.Round(value * 100); }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 8)]
		[CSVColumn(LineFormat.Workertool, 11)]
		[Mappable]
		public string FarbeKurz { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 17)]
		[CSVColumn(LineFormat.Workertool, 26)]
		[Mappable]
		public string FarbeLang { get; set; }
		[Mappable]
		public int? Garantie { get; set; }
		[Mappable]
		public string Geschlecht { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 46)]
		[Mappable]
		public double? GewichtKG { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 9)]
		[CSVColumn(LineFormat.Workertool, 12)]
		[Mappable]
		public string GroesseKurz { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 18)]
		[CSVColumn(LineFormat.Workertool, 27)]
		[Mappable]
		public string GroesseLang { get; set; }
		[Mappable]
		public string GroesseLaptopfach { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 3)]
		[CSVColumn(LineFormat.Workertool, 6)]
		[Mappable]
		public string HauptgruppeKurz { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 12)]
		[CSVColumn(LineFormat.Workertool, 21)]
		[Mappable]
		public string HauptgruppeLang { get; set; }
		[Mappable]
		public string Herstellungsland { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 45)]
		[Mappable]
		public int? HoeheCM { get; set; }
		[Mappable]
		public int? LaengeTiefe2CM { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 43)]
		[Mappable]
		public int? LaengeTiefeCM { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 24)]
		[Mappable]
		public string Lagerort { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 20)]
		[Mappable]
		public string Lieferantenartikelname { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 11)]
		[CSVColumn(LineFormat.Workertool, 13)]
		[Mappable]
		public string Lieferantenfarbe { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 32)]
		[Mappable]
		public string LieferantGLN01 { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 33)]
		[Mappable]
		public string LieferantGLN02 { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 34)]
		[Mappable]
		public string LieferantGLN03 { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 35)]
		[Mappable]
		public string LieferantGLN04 { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 36)]
		[Mappable]
		public string LieferantGLN05 { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 37)]
		[Mappable]
		public string LieferantGLN06 { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 38)]
		[Mappable]
		public string LieferantGLN07 { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 39)]
		[Mappable]
		public string LieferantGLN08 { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 40)]
		[Mappable]
		public string LieferantGLN09 { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 41)]
		[Mappable]
		public string LieferantGLN10 { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 0)]
		[CSVColumn(LineFormat.Workertool, 2)]
		[Mappable]
		public string LieferantnameKurz { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 1)]
		[CSVColumn(LineFormat.Workertool, 3)]
		[Mappable]
		public string LieferantnameLang { get; set; }
		[Mappable]
		public string Materialien { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 5)]
		[CSVColumn(LineFormat.Workertool, 8)]
		[Mappable]
		public string Merkmal3Kurz { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 14)]
		[CSVColumn(LineFormat.Workertool, 23)]
		[Mappable]
		public string Merkmal3Lang { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 6)]
		[CSVColumn(LineFormat.Workertool, 9)]
		[Mappable]
		public string Merkmal4Kurz { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 15)]
		[CSVColumn(LineFormat.Workertool, 24)]
		[Mappable]
		public string Merkmal4Lang { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 7)]
		[CSVColumn(LineFormat.Workertool, 10)]
		[Mappable]
		public string Merkmal5Kurz { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 16)]
		[CSVColumn(LineFormat.Workertool, 25)]
		[Mappable]
		public string Merkmal5Lang { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 42)]
		[Mappable]
		public string MWST { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 54)]
		[Mappable]
		public string OhneBestandspruefung { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 51)]
		[Mappable]
		public string Pflegehinweise { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 48)]
		[Mappable]
		public string Produktbezeichnung { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 23)]
		[Mappable]
		public string Referenz { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 10)]
		[Mappable]
		public string SaisonKurz { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 19)]
		[Mappable]
		public string SaisonLang { get; set; }
		[Mappable]
		public string SKU { get; set; }
		[Mappable]
		public string SKU2 { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 31)]
		[Mappable]
		public string VK2 { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 30)]
		[CSVColumn(LineFormat.Workertool, 17)]
		[Mappable]
		public int VKCent { get; set; }
		/// <summary>
		/// Same cent-to-euro conversion as EKEuro, over VKCent.
		/// </summary>
		[Mappable]
		public double VKEuro { get => VKCent / (double)100; set => VKCent = (int)Math.Round(value * 100); }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 47)]
		[Mappable]
		public double? Volumen2Liter { get; set; }
		[Mappable]
		public double? VolumenLiter { get; set; }
		[Mappable]
		public string WarengruppeBTECode { get; set; }
		[Mappable]
		public string WarengruppeDTBCode { get; set; }
		[Mappable]
		public string WarengruppeEASCode { get; set; }
		[Mappable]
		public string WarengruppeFEDASCode { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 4)]
		[CSVColumn(LineFormat.Workertool, 7)]
		[Mappable]
		public string WarengruppeKurz { get; set; }
		[CSVColumn(LineFormat.LS_ARTIKEL_DATEN_EXPORT, 13)]
		[CSVColumn(LineFormat.Workertool, 22)]
		[Mappable]
		public string WarengruppeLang { get; set; }
		[Mappable]
		public string WarengruppeModeCode { get; set; }
		[Mappable]
		public string Zolltarifnummer { get; set; }

        /// <summary>
        /// Formats and indexes without a mapped property are ignored without error, so extra
        /// columns are simply dropped.
        /// </summary>
        public void SetValue(LineFormat format, int index, string val)
        {
			if (!FieldMap.ContainsKey(format))
				return;

			var map = FieldMap[format];
			if (!map.ContainsKey(index))
				return;
			var info = map[index];

			
			// The conversion is chosen on the underlying type, so int? and int share the integer
			// branch.
			var type = Nullable.GetUnderlyingType(info.PropertyType) ?? info.PropertyType;

            try
            {
				
				object parsedval;
                // Blank text for a nullable property becomes null; the branches below therefore
                // see blanks only for non-nullable types.
                if (Nullable.GetUnderlyingType(info.PropertyType) != null && String.IsNullOrWhiteSpace(val))
				{
					parsedval = null;
				}
                else if (type == typeof(int) || type == typeof(long))
                {
                    // A blank cell for a non-nullable int or long gets the type's default of 0.
                    if (String.IsNullOrWhiteSpace(val))
						parsedval = Activator.CreateInstance(type);
					else
                    {
						// Only the part after the first '/' (or, if there is none, the first '-')
						// is kept, so "3/12" becomes "12". A separator at position 0 is not cut,
						// so "-5" stays negative.
						var pos = val.IndexOf('/');
						if (pos == -1)
							pos = val.IndexOf('-');
						if (pos > 0)
							val = val.Substring(pos + 1);

						// A comma counts as the decimal separator: "7,9" is read as a double and
						// cast to long, truncating to 7 before conversion to the target type.
						if (val.Contains(","))
                        {
							val = val.Replace(',', '.');
							parsedval = ObjectExtension.ChangeType((long)ObjectExtension.ChangeType<double>(val), type);
                        }
                        else
							parsedval = ObjectExtension.ChangeType(val, type);
                    }
						
				}

                else if (type == typeof(double))
                {
					// Only non-nullable doubles reach this blank case, and they get 0.
					if (String.IsNullOrWhiteSpace(val))
						parsedval = 0d;
                    else { 
					var pos = val.IndexOf('/');
					if (pos == -1)
						pos = val.IndexOf('-');
					if (pos > 0)
						val = val.Substring(pos + 1);

					// Same separator trimming as the integer branch, then commas become dots, so
					// "1,5" gives 1.5 and "2/1,5" also gives 1.5.
					parsedval = ObjectExtension.ChangeType<double>(val.Replace(",", "."));
                    }
                }
                else
					parsedval = ObjectExtension.ChangeType(val, type);


				// Writes through reflection; a value the setter rejects is wrapped like any parse
				// error.
				info.SetValue(this, parsedval);
			}
            catch(Exception ex)
            {
				// Wraps any failure with the property name, column index, raw value after
				// trimming, original message and property type, keeping the original as the inner
				// exception.
				throw new Exception(String.Format("Kann feld {0}(Index {1}) nicht setzten! {3} '{2}' => {4}",info.Name,index,val,ex.Message,info.PropertyType),ex);
            }
        }
    }
}
