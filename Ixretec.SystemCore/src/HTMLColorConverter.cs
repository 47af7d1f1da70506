/*
 * Converts between Unity colours and hex strings without a leading '#'. RGBToHex writes six
 * uppercase digits and drops alpha; HexToRGBA reads RRGGBB or RRGGBBAA.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Ixretec.SystemCore
{
	public class HTMLColorConverter {

		public static string RGBToHex( Color32 color ) {
            return color.r.ToString( "X2" ) + color.g.ToString( "X2" ) + color.b.ToString( "X2" );
        }

		public static Color HexToRGBA( string hex ) {
			// For example, "FF8000" gives 255, 128, 0 with alpha 255. Any other length or a bad
			// digit pair logs an error and returns magenta.
			if ( hex.Length == 6 || hex.Length == 8 ) {
				Byte r, g, b, a;
				bool retValue;
				retValue = Byte.TryParse( hex.Substring( 0, 2 ), NumberStyles.HexNumber, null, out r );
				retValue &= Byte.TryParse( hex.Substring( 2, 2 ), NumberStyles.HexNumber, null, out g );
				retValue &= Byte.TryParse( hex.Substring( 4, 2 ), NumberStyles.HexNumber, null, out b );
				
				if ( hex.Length == 6 )
					a = 0xFF;
				else
					retValue &= Byte.TryParse( hex.Substring( 6, 2 ), NumberStyles.HexNumber, null, out a );
				
				if ( retValue )
					return new Color32( r, g, b, a );
			}
			Debug.LogError( "HexToRGBA: Invalid input " + hex );
			return Color.magenta;
		}
	}

}
