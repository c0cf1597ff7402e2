/*
 * A XAML markup extension that loads one fixed image from the application's resources and returns
 * it as a System.Drawing image, or null when no resource stream is returned.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Resources;

		namespace WindowsFirewallControl
		{
			
public class PictureBoxExtension : MarkupExtension
{
    [MethodImpl (MethodImplOptions.NoInlining)]
public override object ProvideValue (IServiceProvider serviceProvider) 
{
Uri uriSource = new Uri ("Resources/earthsafe.png" , UriKind.Relative);
StreamResourceInfo streamResourceInfo = Application.GetResourceStream (uriSource);

// A null lookup result falls through to returning null rather than reading Stream.
if (!ReferenceEquals (null, streamResourceInfo)) 
{
// Image.FromStream needs the stream to stay open for as long as the image is used.
return System.Drawing.Image.FromStream (streamResourceInfo.Stream);
}

return null;

}

}
		}
