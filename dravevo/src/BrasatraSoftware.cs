using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace dravevo
{
	/// <summary>
	/// Empty class
	/// </summary>
	public class BrasatraSoftware
	{
		//class constructor
		public BrasatraSoftware()
		{

		}
	}
}
