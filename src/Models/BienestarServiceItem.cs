/*
 * Display item for a service entry: an integer type plus its name.
 */
using System;
using GaldeRix.Common.Resources;
using Xamarin.Forms;

namespace GaldeRix.Models
{
	public class BienestarServiceItem
	{
        public int Type { get; set; }

		public string Name { get; set; }
	}
}
