/*
 * Bare view model for the critical error view, adding nothing to BaseViewModel.
 */
using AbCommons.ViewModels;

namespace Talteto.ViewModels
{
	public class CriticalErrorViewModel : BaseViewModel
	{
		public CriticalErrorViewModel()
		{
		}
	}
}
