/*
 * Holds the tool settings as observable properties that raise a change notification on each set,
 * and can be copied and written as XML. The plain password is marked XmlIgnore, so XmlSerializer
 * does not write it. It travels through SecretDefaultPassword instead. Its getter encodes the
 * password as UTF-16 bytes, inverts every bit and Base64-encodes the result. Its setter runs the
 * same steps in reverse and assigns DefaultPasword.
 */
using System;
using System.Xml.Serialization;
using de.BrileTia.Core.UI;
using de.BrileTia.Core;
using System.Text;

namespace de.BrileTia.PIM.Data;

[Serializable]
public class PimToolsSettings : NotifyBase, ICloneable<PimToolsSettings>
{



    private bool _EnableTrace;
    public bool EnableTrace
    {
        get => _EnableTrace;
        set
        {
            _EnableTrace = value;
            RaisePropertyChanged();
        }
    }

    private string _DefaultUsername;
    public string DefaultUsername
    {
        get => _DefaultUsername;
        set
        {
            _DefaultUsername = value;
            RaisePropertyChanged();
        }
    }

    private string _DefaultPasword;
    [XmlIgnore]
    public string DefaultPasword
    {
        get => _DefaultPasword;
        set
        {
            _DefaultPasword = value;
            RaisePropertyChanged();
        }
    }
    /// <summary>
    /// A null password is read as empty. A null value on set decodes to an empty password rather
    /// than throwing.
    /// </summary>
    public string SecretDefaultPassword
    {
        get
        {
            var bytes = Encoding.Unicode.GetBytes(DefaultPasword ?? string.Empty);
            SwitchBits(bytes);
            return Convert.ToBase64String(bytes);
        }
        set
        {
            var bytes = Convert.FromBase64String(value ?? string.Empty);
            SwitchBits(bytes);
            DefaultPasword = Encoding.Unicode.GetString(bytes);
            RaisePropertyChanged();
        }
    }

    private bool _ImportSkipInvalidNumberErrors;
    public bool ImportSkipInvalidNumberErrors
    {
        get => _ImportSkipInvalidNumberErrors;
        set { _ImportSkipInvalidNumberErrors = value; RaisePropertyChanged(); }
    }

    /// <summary>
    /// Copies the plaintext password directly, so the clone needs no Base64 round trip.
    /// </summary>
    public PimToolsSettings Clone()
    {
        return new PimToolsSettings
        {
            DefaultUsername = this.DefaultUsername,
            DefaultPasword = this.DefaultPasword,
            EnableTrace = this.EnableTrace,
            ImportSkipInvalidNumberErrors = ImportSkipInvalidNumberErrors
        };
    }

    object ICloneable.Clone()
    {
        return this.Clone();
    }

    /// <summary>
    /// Inverts each byte in place, for example 0x41 becomes 0xBE. Applying it twice restores the
    /// input, which is why the getter and setter can share it.
    /// </summary>
    static void SwitchBits(byte[] arr)
    {
        for (var i = 0; i < arr.Length; i++)
            arr[i] = (byte)~arr[i];
    }
}
