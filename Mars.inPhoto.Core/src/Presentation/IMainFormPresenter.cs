/*
 * Hands a presenter the main window it is to wire up.
 */
using Mars.inPhoto.Core.UI;

namespace Mars.inPhoto.Core.Presentation
{
	public interface IMainFormPresenter
	{
		void SetMainForm(IMainForm mainForm);
	}
}
