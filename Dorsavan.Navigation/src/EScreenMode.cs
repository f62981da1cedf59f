/*
 * Names the two main screen states recorded in each history snapshot.
 */
namespace Talderia.Dorsavan.Navigation
{
	public enum EScreenMode
	{
		Home = 0,
		Detail = 1
	}
}
