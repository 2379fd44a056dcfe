namespace Mars.inPhoto.Core.Profiles
{
	/// <summary>
	/// Which pictures a capture saves when the image processing annotates them.
	/// </summary>
	public enum ResultImageSavingOption
	{
		ImageWithoutAnnotations,
		ImageWithAnnotationsOnly,
		SaveBoth
	}
}
