/*
 * Serializable class with no fields that carries nothing beyond its type.
 */
using System;

namespace Ixnonia {

	[Serializable]
	public class DebugEmpty {

		public DebugEmpty() {

		}

	}

}
