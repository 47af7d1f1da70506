/*
 * An immutable hash builder: each Add returns a new combiner holding hash*31 + value. Default
 * seeds 17, so Default.Add(1).Add(2) gives (17*31+1)*31+2 = 16370.
 */
using UnityEngine;

namespace Ixretec.SystemCore
{
    public struct HashCombiner 
	{
		private readonly int hash;
	
		public HashCombiner( int value ) {
			this.hash = value;
		}
		public HashCombiner Add( int value ) {
			return new HashCombiner( ( this.hash * 31 ) + value );
		}

		public HashCombiner Add( float value ) {
			return this.Add( value.GetHashCode() );
		}

		public HashCombiner Add( Vector3 value )
		{
			HashCombiner newThis = this.Add( value.x );
			newThis = newThis.Add(value.y);
			return newThis.Add(value.z);
		}

		public override int GetHashCode() {
			return this.hash;
		}

		public static HashCombiner Zero = new HashCombiner( 0 );
		public static HashCombiner Default = new HashCombiner( 17 );
	}
}
