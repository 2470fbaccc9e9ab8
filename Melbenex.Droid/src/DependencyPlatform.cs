/*
 * Registers DependencyPlatform with the Xamarin.Forms DependencyService as the Android Dependency.
 * Both page hooks are empty, so nothing happens on Android.
 */
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Android.Content;
using Android.OS;
using Android.Net;

[assembly: Xamarin.Forms.Dependency (typeof (Melbenex.Droid.DependencyPlatform))]

namespace Melbenex.Droid
{
	public class DependencyPlatform : Dependency
	{
		public void OnAppearing (ContentPage content)
		{
		}

		public void OnSizeAllocated (ContentPage content)
		{
		}
	}
}
