/*
 * Lets the user mark a room on a floor plan by clicking the image in a Telerik image editor. A
 * left click is mapped from screen position to bitmap pixel. The area at that pixel is coloured
 * with Images.ColoraArea and stored as the selected room's position and map on the
 * BuildingSettingsVM. Clicking an area that is already highlighted resets the room map instead.
 */
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsUtility;
using Microsoft.Win32;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Image = System.Windows.Controls.Image;
using Point = System.Drawing.Point;

namespace MiriLia.NsModules.NsIsolation.View
{
	public class ImageEditor : Telerik.Windows.Controls.RadImageEditor
	{
		private BaseLogged _log = new BaseLogged();
		public static Color HILIGHTROOM_COLOR = Color.LightGreen;
		public static Color HILIGHTPARTITION2_COLOR = Color.LightPink;

		public ImageEditor()
		{
			// The last argument is true so the handler still runs after the editor has marked the
			// mouse event handled.
			AddHandler(UserControl.MouseLeftButtonDownEvent, new MouseButtonEventHandler(RoomPlan_MouseDown), true);
		}

		public Bitmap? ColoraArea(IsolationMainVM vm, Bitmap bmp, Point point, Color color)
		{
			Bitmap? bitmap = null;
			try
			{
				// Errors from the colouring are logged and turned into a null result.
				bitmap = Images.ColoraArea(bmp, point, color);
			}
			catch (Exception ex)
			{
				_log.Log.Error(ex);
				bitmap = null;
			}
			return bitmap;
		}

		private void RoomPlan_MouseDown(object sender, MouseButtonEventArgs e)
		{
			var image = e.OriginalSource as Image;
			if (image != null)
			{
				var source = image.Source as BitmapSource;
				if (source != null)
				{
					var vm = this.DataContext as BuildingSettingsVM;
					// Clicks count only when a room is selected and no partition is selected.
					if (vm != null && vm.SelectedRoom != null && vm.SelectedPartition == null)
					{
						// The click is scaled from rendered size to pixel size and clamped to the
						// last pixel. For example, a 1000-pixel-wide bitmap rendered 500 wide with
						// a click at x 499.8 gives 999.6, which rounds to 1000 and is clamped to
						// 999.
						var p = e.GetPosition(image);
						var sorgente = ResourceDictionaries.Utility.ConvertToBitmap(source);
						//COORDINATE IMMAGINE
						var point = new Point(Math.Min(Convert.ToInt32((sorgente.Width / image.RenderSize.Width) * p.X), sorgente.Width - 1), Math.Min(Convert.ToInt32((sorgente.Height / image.RenderSize.Height) * p.Y), sorgente.Height - 1));
						// A pixel already in the highlight colour makes the click act as a reset
						// instead of a new selection.
						var colore = sorgente.GetPixel(point.X, point.Y);
						//SE NON AREA GIA CLICCATA
						if (colore.ToArgb() != HILIGHTROOM_COLOR.ToArgb())
						{
							//RIPOSIZIONIO AREA
							if (vm.SelectedRoom.Position != null)
							{
								// When the room already has a position, the map is reset first, so
								// the new colouring starts from the reset image rather than from
								// the one with the old highlight.
								var temp = vm.ResetRoomMap();
								if (temp != null)
								{
									sorgente = ResourceDictionaries.Utility.ConvertToBitmap(temp);
								}
							}
							if (sorgente != null)
							{
								vm.SelectedRoom.Position = point;
								vm.SelectedRoom.Map = ColoraArea(vm.MainVM, sorgente, vm.SelectedRoom.Position.Value, HILIGHTROOM_COLOR);
								vm.RoomMap = ResourceDictionaries.Utility.ConvertToSource(vm.SelectedRoom.Map);
							}
						}
						else
						{
							vm.ResetRoomMap();
						}
					}
				}
			}
		}
	}
}
