/*
 * Picks which of three save actions a capture destination runs. When processing is not
 * "Measurements", the original is always saved; otherwise the result-saving option chooses
 * original only, extra only, or both.
 */
using System;
using Mars.inPhoto.Core.Profiles;
using Mars.inPhoto.Core.Properties;

namespace Mars.inPhoto.Core.CaptureDestinations
{
	public static class CaptureHelper
	{
		public static void Save(
			Action saveOriginal,
			Action saveExtra,
			Action saveBoth)
		{
			if (Settings.Default.ImageProcessingType != "Measurements" 
				|| Settings.Default.ResultImageSavingOption == ResultImageSavingOption.ImageWithoutAnnotations)
			{
				saveOriginal();
				return;
			}

			if (Settings.Default.ResultImageSavingOption == ResultImageSavingOption.ImageWithAnnotationsOnly)
			{
				saveExtra();
				return;
			}

			if (Settings.Default.ResultImageSavingOption == ResultImageSavingOption.SaveBoth)
			{
				saveBoth();
				return;
			}

			// Any saving option other than the three handled above throws.
			throw new ArgumentOutOfRangeException();
		}
	}
}
