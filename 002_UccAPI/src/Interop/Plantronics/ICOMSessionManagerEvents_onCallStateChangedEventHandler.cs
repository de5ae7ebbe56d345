/*
 * Declares the callback signature for a COM call-state-changed event, whose single argument
 * arrives marshaled as a COM interface.
 */
using System.Runtime.InteropServices;

namespace Interop.Plantronics
{
	using System.Runtime.InteropServices;
	using System.Runtime.InteropServices.ComTypes;

	/// <summary>
	/// TypeIdentifier gives this delegate type equivalence with other declarations carrying the
	/// same identifier and name, so embedded interop copies are treated as one type.
	/// </summary>
	[TypeIdentifier("69ED1B66-6D98-4C42-858E-7D8CB2728AB7", "Interop.Plantronics.ICOMSessionManagerEvents_onCallStateChangedEventHandler")]
	public delegate void ICOMSessionManagerEvents_onCallStateChangedEventHandler([In, MarshalAs(UnmanagedType.Interface)] COMCallEventArgs callEventArgs);
}
