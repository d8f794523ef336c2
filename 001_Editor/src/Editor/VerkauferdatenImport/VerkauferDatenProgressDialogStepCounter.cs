/*
 * Tracks a step number against a fixed maximum and writes localized "step X of Y" texts into a
 * progress dialog's title and description. The resource keys can be overridden per use.
 */
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.UI;
using System;

namespace de.BrileTia.PIM.Editor.VerkauferdatenImport
{
	/// <summary>
	/// As a struct it is copied by value, so BeginStep on a copy does not advance the original's
	/// CurrentStep.
	/// </summary>
	internal struct VerkauferDatenProgressDialogStepCounter
	{
		private readonly string resourceKeyDescriptionStepXOfY;

		private readonly string resourceKeyDescriptionStepXOfYStepNameZ;

		private readonly string resourceKeyTitleStepXOfY;

		private readonly string resourceKeyTitleStepXOfYStepNameZ;

		public int CurrentStep
		{
			get;
			private set;
		}

		public ProgressDialog Dialog
		{
			get;
		}

		public int MaxSteps
		{
			get;
		}

		public VerkauferDatenProgressDialogStepCounter(ProgressDialog dialog, int maxSteps, string resourceKeyTitleStepXOfY = "sellerDataImportProgressDialogStepXOfYTitle", string resourceKeyTitleStepXOfYStepNameZ = "sellerDataImportProgressDialogStepXOfYTitleZ", string resourceKeyDescriptionStepXOfY = "sellerDataImportProgressDialogStepXOfYDescription", string resourceKeyDescriptionStepXOfYStepNameZ = "sellerDataImportProgressDialogStepXOfYDescriptionZ")
		{
			Dialog = dialog;
			MaxSteps = maxSteps;
			CurrentStep = 0;
			this.resourceKeyTitleStepXOfY = resourceKeyTitleStepXOfY;
			this.resourceKeyTitleStepXOfYStepNameZ = resourceKeyTitleStepXOfYStepNameZ;
			this.resourceKeyDescriptionStepXOfY = resourceKeyDescriptionStepXOfY;
			this.resourceKeyDescriptionStepXOfYStepNameZ = resourceKeyDescriptionStepXOfYStepNameZ;
		}

		/// <summary>
		/// Increments before displaying, so the first call on a new counter shows step 1.
		/// </summary>
		public void BeginStep(string stepName = null)
		{
			CurrentStep++;
			SetStep(CurrentStep, stepName);
		}

		/// <summary>
		/// Goes back to zero and immediately begins step 1, without a step name.
		/// </summary>
		public void Reset()
		{
			CurrentStep = 0;
			BeginStep();
		}

		/// <summary>
		/// Only the upper bound is checked. With MaxSteps 3, the third BeginStep shows 3 of 3 and a
		/// fourth throws before the dialog changes. A null stepName selects the keys formatted with
		/// step and maximum only; otherwise the name is passed as a third format argument.
		/// </summary>
		public void SetStep(int step, string stepName = null)
		{
			if (step > MaxSteps)
			{
				throw new ArgumentOutOfRangeException("Bad step or MaxSteps value!");
			}
			if (stepName == null)
			{
				Dialog.Title = AppEx.AppFindString(resourceKeyTitleStepXOfY, step, MaxSteps);
				Dialog.Description = AppEx.AppFindString(resourceKeyDescriptionStepXOfY, step, MaxSteps);
			}
			else
			{
				Dialog.Title = AppEx.AppFindString(resourceKeyTitleStepXOfYStepNameZ, step, MaxSteps, stepName);
				Dialog.Description = AppEx.AppFindString(resourceKeyDescriptionStepXOfYStepNameZ, step, MaxSteps, stepName);
			}
		}
	}
}
