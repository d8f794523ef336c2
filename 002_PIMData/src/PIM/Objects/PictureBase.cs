/*
 * Moves picture data between a Stream property and a BLOB column around the shared mapper. On
 * writing, GetValues turns the stream into a byte array, or drops the column when no stream is
 * set. On reading, Map wraps the fetched bytes in a new MemoryStream. Dispose releases whatever
 * stream is held at that moment, and replacing DataSteam through its setter does not dispose the
 * previous one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    /// <summary>
    /// Ein Bild in der Datenbank, das zu einem Datensatz (<see cref="ForeignKey"/>) gehört.
    /// Die Bilddaten (<see cref="DataSteam"/>) liegen als BLOB in der Spalte DataSteam: gelesen werden sie nur, wenn die
    /// Abfrage die Spalte enthält, geschrieben nur, wenn ein Stream gesetzt ist.
    /// </summary>
    public abstract class PictureBase : IDAddedChangedObject, IDisposable
    {
        private Stream _DataSteam;
        private long? _ForeignKey;
        private int _Index;
        private bool _IstHauptbild;
        private string _Name;
        private ImageType? _Type;

        [Mappable(Direction = MapDirection.Write)]
        public Stream DataSteam
        {
            get { return _DataSteam; }
            set
            {
                _DataSteam = value;
                RaisePropertyChanged(nameof(DataSteam));
            }
        }

        [Mappable]
        public virtual long? ForeignKey
        {
            get { return _ForeignKey; }
            set
            {
                _ForeignKey = value;
                RaisePropertyChanged(nameof(ForeignKey));
            }
        }

        [Mappable]
        public int Index
        {
            get { return _Index; }
            set
            {
                _Index = value;
                RaisePropertyChanged(nameof(Index));
            }
        }

        /// <summary>
        /// Only positive IDs count as valid, so 0 and negative values give false.
        /// </summary>
        public bool IsIDValid => ID > 0;

        [Mappable]
        public bool IstHauptbild
        {
            get { return _IstHauptbild; }
            set
            {
                _IstHauptbild = value;
                RaisePropertyChanged(nameof(IstHauptbild));
            }
        }

        [Mappable]
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        [Mappable]
        public ImageType? Type
        {
            get { return _Type; }
            set
            {
                _Type = value;
                RaisePropertyChanged(nameof(Type));
            }
        }

        public void Dispose()
        {
            _DataSteam?.Dispose();
        }

        public override Dictionary<string, object> GetValues(MapConversionFlags flags, bool includePrimaryKeys = false)
        {
            var values = base.GetValues(flags, includePrimaryKeys);
            var column = GetMap().GetField(nameof(DataSteam)).Name;
            // The column is handled only when the base values already contain it, so when the base
            // leaves it out nothing is added here.
            if (values.ContainsKey(column))
            {
                if (DataSteam == null)
                {
                    // Without a stream the column is removed instead of being set to null, so no
                    // value for it is written at all.
                    values.Remove(column);
                }
                else
                {
                    // The stream becomes a byte array for the column value. ReadAllBytes decides
                    // how its position is treated.
                    values[column] = ReadAllBytes(DataSteam);
                }
            }
            return values;
        }

        public override void Map(ColumnValueSource source, MapConversionFlags flags)
        {
            base.Map(source, flags);
            var map = GetMap();
            var column = map.GetField(nameof(DataSteam)).Name;
            // The table-qualified key is tried first, for example VariationPicture.DataSteam for a
            // VariationPicture, and then the bare column name. If neither is present, the current
            // DataSteam stays as it is.
            if (source.TryGetValue(map.TableName + "." + column, out var value) || source.TryGetValue(column, out value))
            {
                // Only a byte array becomes a stream, and any other found value, null included,
                // sets DataSteam to null.
                DataSteam = value is byte[] data ? new MemoryStream(data) : null;
            }
        }

        private static byte[] ReadAllBytes(Stream stream)
        {
            // MemoryStream.ToArray returns the whole content regardless of Position, so no seeking
            // is needed on this path.
            if (stream is MemoryStream memoryStream)
            {
                return memoryStream.ToArray();
            }
            // A seekable stream is copied in full from position 0, and the caller's position is
            // restored afterwards. A non-seekable stream is copied from where it stands to its end
            // and is left consumed.
            var position = stream.CanSeek ? stream.Position : 0;
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                if (stream.CanSeek)
                {
                    stream.Position = position;
                }
                return copy.ToArray();
            }
        }
    }
}
