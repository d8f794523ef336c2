/*
 * Shows, for one import field, the values found in the files next to the current PIM value, and
 * computes state that a template can bind to. FileValues is the only writable data input. Its
 * change callback copies the most used file value into RecommendedValuesInFile, RecommendedValue
 * and SelectedFileValue, and copies the current PIM value into CurrentPimValue. Changes to those
 * read-only properties fire further callbacks that recompute HasRecommendedValue,
 * CurrentPimValueIsRecommendedValue and RecommendedValuesIsUsedInMultipleFiles, so the derived
 * flags follow FileValues without extra calls.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace de.BrileTia.PIM.Editor.VerkauferdatenImport {
    class ImportDialogFileValuesCell : Control {
        public static readonly DependencyProperty CommandParameterProperty;
        public static readonly DependencyProperty CommandProperty;
        public static readonly DependencyProperty CommandTargetProperty;
        public static readonly DependencyProperty CurrentPimValueIsRecommendedValueProperty;
        public static readonly DependencyProperty CurrentPimValueProperty;
        public static readonly DependencyProperty FileValuesProperty;
        public static readonly DependencyProperty HasRecommendedValueProperty;
        public static readonly DependencyProperty RecommendedValueProperty;
        public static readonly DependencyProperty RecommendedValuesInFileProperty;
        public static readonly DependencyProperty RecommendedValuesIsUsedInMultipleFilesProperty;
        public static readonly DependencyProperty SelectedFileValueProperty;
        /// <summary>
        /// Keys for the six read-only properties. Only code holding a key can set the value, which
        /// keeps the derived state under the control's own callbacks.
        /// </summary>
        static readonly DependencyPropertyKey CurrentPimValueIsRecommendedValuePropertyKey;
        static readonly DependencyPropertyKey CurrentPimValuePropertyKey;
        static readonly DependencyPropertyKey HasRecommendedValuePropertyKey;
        static readonly DependencyPropertyKey RecommendedValuePropertyKey;
        static readonly DependencyPropertyKey RecommendedValuesInFilePropertyKey;
        static readonly DependencyPropertyKey RecommendedValuesIsUsedInMultipleFilesPropertyKey;
        Button PART_ImportDetailsButton;
        static ImportDialogFileValuesCell() {
            // The refresh is triggered by assigning a different VariationField object; changes
            // inside the same object do not fire this callback.
            FileValuesProperty = DependencyProperty.Register("FileValues", typeof(VariationField), typeof(ImportDialogFileValuesCell), new PropertyMetadata(null, FileValues_Changed));
            // Registered as writable, so a binding or the template can change the selection after
            // FileValues has preset it.
            SelectedFileValueProperty = DependencyProperty.Register("SelectedFileValue", typeof(string), typeof(ImportDialogFileValuesCell), new FrameworkPropertyMetadata(null, SelectedFileValue_Changed));

            // The read-only registrations return keys. CurrentPimValue, RecommendedValue and
            // RecommendedValuesInFile get change callbacks because the flags depend on them, while
            // the three bool properties are outputs that default to false.
            CurrentPimValueIsRecommendedValuePropertyKey = DependencyProperty.RegisterReadOnly("CurrentPimValueIsRecommendedValue", typeof(bool), typeof(ImportDialogFileValuesCell), new PropertyMetadata(false));
            CurrentPimValuePropertyKey = DependencyProperty.RegisterReadOnly("CurrentPimValue", typeof(string), typeof(ImportDialogFileValuesCell), new PropertyMetadata(null, CurrentPimValue_Changed));
            HasRecommendedValuePropertyKey = DependencyProperty.RegisterReadOnly("HasRecommendedValue", typeof(bool), typeof(ImportDialogFileValuesCell), new PropertyMetadata(false));
            RecommendedValuePropertyKey = DependencyProperty.RegisterReadOnly("RecommendedValue", typeof(string), typeof(ImportDialogFileValuesCell), new PropertyMetadata(null, RecommendedValue_Changed));
            RecommendedValuesInFilePropertyKey = DependencyProperty.RegisterReadOnly("RecommendedValuesInFile", typeof(VariationFieldValue), typeof(ImportDialogFileValuesCell), new PropertyMetadata(null, RecommendedValuesInFile_Changed));
            RecommendedValuesIsUsedInMultipleFilesPropertyKey = DependencyProperty.RegisterReadOnly("RecommendedValuesIsUsedInMultipleFiles", typeof(bool), typeof(ImportDialogFileValuesCell), new PropertyMetadata(false));
            // The public identifiers come from the keys, so GetValue and bindings read the same
            // property that the keys write.
            RecommendedValuesInFileProperty = RecommendedValuesInFilePropertyKey.DependencyProperty;
            RecommendedValueProperty = RecommendedValuePropertyKey.DependencyProperty;
            CurrentPimValueIsRecommendedValueProperty = CurrentPimValueIsRecommendedValuePropertyKey.DependencyProperty;
            HasRecommendedValueProperty = HasRecommendedValuePropertyKey.DependencyProperty;
            RecommendedValuesIsUsedInMultipleFilesProperty = RecommendedValuesIsUsedInMultipleFilesPropertyKey.DependencyProperty;
            CurrentPimValueProperty = CurrentPimValuePropertyKey.DependencyProperty;

            // Makes the default style lookup use this type, so a theme style keyed by
            // ImportDialogFileValuesCell supplies the template. Without it the control would use
            // Control's style and render nothing.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImportDialogFileValuesCell), new FrameworkPropertyMetadata(typeof(ImportDialogFileValuesCell)));
            // AddOwner shares ButtonBase's command property identifiers and metadata with this
            // control instead of registering new ones.
            CommandProperty = ButtonBase.CommandProperty.AddOwner(typeof(ImportDialogFileValuesCell));
            CommandParameterProperty = ButtonBase.CommandParameterProperty.AddOwner(typeof(ImportDialogFileValuesCell));
            CommandTargetProperty = ButtonBase.CommandTargetProperty.AddOwner(typeof(ImportDialogFileValuesCell));

        }


        /// <summary>
        /// Category groups these properties under one heading in a designer property grid.
        /// </summary>
        [Category("ImportDialogFileValuesCell")]
        public ICommand Command {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }
        [Category("ImportDialogFileValuesCell")]
        public object CommandParameter {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }
        [Category("ImportDialogFileValuesCell")]
        public IInputElement CommandTarget {
            get => (IInputElement)GetValue(CommandTargetProperty);
            set => SetValue(CommandTargetProperty, value);
        }

        [Category("ImportDialogFileValuesCell")]
        public string CurrentPimValue {
            get => (string)GetValue(CurrentPimValueProperty);
            // Protected setters write through the key, because SetValue on the public identifier
            // of a read-only property throws.
            protected set => SetValue(CurrentPimValuePropertyKey, value);
        }

        [Category("ImportDialogFileValuesCell")]
        public bool CurrentPimValueIsRecommendedValue {
            get => (bool)GetValue(CurrentPimValueIsRecommendedValueProperty);
            protected set => SetValue(CurrentPimValueIsRecommendedValuePropertyKey, value);
        }

        [Category("ImportDialogFileValuesCell")]
        public VariationField FileValues {
            get => (VariationField)GetValue(FileValuesProperty);
            set => SetValue(FileValuesProperty, value);
        }
        [Category("ImportDialogFileValuesCell")]
        public bool HasRecommendedValue {
            get => (bool)GetValue(HasRecommendedValueProperty);
            protected set => SetValue(HasRecommendedValuePropertyKey, value);
        }
        [Category("ImportDialogFileValuesCell")]
        public string RecommendedValue {
            get => (string)GetValue(RecommendedValueProperty);
            protected set => SetValue(RecommendedValuePropertyKey, value);
        }
        [Category("ImportDialogFileValuesCell")]
        public VariationFieldValue RecommendedValuesInFile {
            get => (VariationFieldValue)GetValue(RecommendedValuesInFileProperty);
            protected set => SetValue(RecommendedValuesInFilePropertyKey, value);
        }
        [Category("ImportDialogFileValuesCell")]
        public bool RecommendedValuesIsUsedInMultipleFiles {
            get => (bool)GetValue(RecommendedValuesIsUsedInMultipleFilesProperty);
            protected set => SetValue(RecommendedValuesIsUsedInMultipleFilesPropertyKey, value);
        }
        [Category("ImportDialogFileValuesCell")]
        public string SelectedFileValue {
            get => (string)GetValue(SelectedFileValueProperty);
            set => SetValue(SelectedFileValueProperty, value);
        }
        static void CurrentPimValue_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var row = (ImportDialogFileValuesCell)d;
            row.UpdateCurrentPimValueIsRecommendedValue();
        }
        static void FileValues_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var row = (ImportDialogFileValuesCell)d;
            var values = (VariationField)e.NewValue;
            // Each assignment fires its own callback. CurrentPimValueIsRecommendedValue is
            // recomputed after both RecommendedValue and CurrentPimValue, so the last
            // recomputation sees both new values. A null FileValues or MostUsed sets all four
            // properties to null.
            row.RecommendedValuesInFile = values?.MostUsed;
            row.RecommendedValue = values?.MostUsed?.Value;
            // Resets the selection to the recommended value on every FileValues change, discarding
            // any earlier choice.
            row.SelectedFileValue = values?.MostUsed?.Value;
            row.CurrentPimValue = values?.CurrentPimValue;
        }
        static void RecommendedValue_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var row = (ImportDialogFileValuesCell)d;
            // Callbacks fire only when the value really changes. If RecommendedValue stays the
            // same, the CurrentPimValue callback handles the comparison instead.
            row.UpdateCurrentPimValueIsRecommendedValue();
            var t = (string)e.NewValue;
            // The string "-" counts as no recommendation, like null or empty: "-" gives false,
            // "12" gives true.
            row.HasRecommendedValue = !String.IsNullOrEmpty(t) && t != "-";
        }
        static void RecommendedValuesInFile_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var row = (ImportDialogFileValuesCell)d;
            row.UpdateRecommendedValuesIsUsedInMultipleFiles();
        }
        static void SelectedFileValue_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var row = (ImportDialogFileValuesCell)d;
        }
        void UpdateCurrentPimValueIsRecommendedValue() {
            // Ordinal, case-insensitive comparison: "abc" equals "ABC", and two nulls are also
            // equal, so a cell with neither a PIM value nor a recommended value reports true.
            CurrentPimValueIsRecommendedValue = String.Equals(CurrentPimValue, RecommendedValue, StringComparison.OrdinalIgnoreCase);
        }
        void UpdateRecommendedValuesIsUsedInMultipleFiles() {
            // True only when more than one distinct file is counted. A null value, or a count of 0
            // or 1, gives false.
            if (RecommendedValuesInFile != null && RecommendedValuesInFile.CountUniqueFilesReferences > 1) {
                RecommendedValuesIsUsedInMultipleFiles = true;
            }
            else {
                RecommendedValuesIsUsedInMultipleFiles = false;
            }
        }
    }
}
