/*
 * Declares COM interfaces for driving terminal sessions from .NET. Sessions hands out session
 * objects, each _Session exposes its screen, and Screen reads text, moves the cursor and sends
 * keys. Item, Open and _Session.Screen return plain IDispatch objects, so callers cast them to
 * these interfaces or use them late-bound. The gap methods hold vtable slots for members not
 * declared here, so each declared member keeps its real slot offset. Removing or reordering one
 * shifts every later call to the wrong slot.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace EXTRA
{
/// <summary>ATM_AREA</summary>
public enum ATM_AREA
{
/// <summary>ATM_AREA_CAREA</summary>
		ATM_AREA_CAREA	= 0,
/// <summary>ATM_AREA_VISIBLE</summary>
		ATM_AREA_VISIBLE	= 1,
/// <summary>ATM_AREA_MODIFIED</summary>
		ATM_AREA_MODIFIED	= 2,
/// <summary>ATM_AREA_HIGHLITED</summary>
		ATM_AREA_HIGHLITED	= 3,
/// <summary>ATM_AREA_PS</summary>
		ATM_AREA_PS	= 4,
/// <summary>ATM_AREA_RAWSCREEN</summary>
		ATM_AREA_RAWSCREEN	= 10,
/// <summary>ATM_AREA_RAWCURSOR</summary>
		ATM_AREA_RAWCURSOR	= 11,
/// <summary>ATM_AREA_RAWPS</summary>
		ATM_AREA_RAWPS	= 12 
}

/// <summary>ATM_WRAP</summary>
public enum ATM_WRAP
{
/// <summary>ATM_WRAP_NONE</summary>
		ATM_WRAP_NONE	= 0,
/// <summary>ATM_WRAP_ON</summary>
		ATM_WRAP_ON	= 1,
/// <summary>ATM_WRAP_OFF</summary>
		ATM_WRAP_OFF	= 2 
}
}

namespace EXTRA
{
/// <summary>Screen Interface</summary>
[ComImport, DefaultMember("Name"), Guid("0A0F3720-9F5C-11CE-ADDE-0000C02F4A7A"), TypeIdentifier]
public interface Screen
{
	/// <summary>
	/// With DispId 0 and DefaultMember("Name"), Name is the default property for late-bound
	/// callers.
	/// </summary>
	[DispId(0)]
	string Name { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)]
	[return: MarshalAs(UnmanagedType.BStr)]
	get; }

	/// <summary>Reserved method entry _VtblGap1_1</summary>
	[SpecialName]
	void _VtblGap1_1();

	[DispId(2)]
	short Col {
		[MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
		get;
		// PreserveSig on this setter means a failure HRESULT is not raised as an exception, so a
		// rejected column can pass without error. The getter lacks the flag and throws on failure.
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(2)]
		[param: In]
		set;
	}

	[DispId(3)]
	short Cols {
		[MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
		get;
	}

	/// <summary>Reserved method entry _VtblGap2_1</summary>
	[SpecialName]
	void _VtblGap2_1();

	[DispId(12)]
	short Row {
		[MethodImpl(MethodImplOptions.InternalCall), DispId(12)]
		get;
		// As with Col, a failed set of Row raises no exception because of PreserveSig.
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(12)]
		[param: In]
		set;
	}

	[DispId(13)]
	short Rows {
		[MethodImpl(MethodImplOptions.InternalCall), DispId(13)]
		get;
	}

	[DispId(14)]
	int Updated {
		[MethodImpl(MethodImplOptions.InternalCall), DispId(14)]
		get;
	}

	/// <summary>Reserved method entry _VtblGap3_1</summary>
	[SpecialName]
	void _VtblGap3_1();

	/// <summary>
	/// OIA comes back as a bare IDispatch with no matching interface here, so it can only be used
	/// late-bound.
	/// </summary>
	[DispId(38)]
	object OIA { [MethodImpl(MethodImplOptions.InternalCall), DispId(38)]
	[return: MarshalAs(UnmanagedType.IDispatch)]
	get; }

	/// <summary>Reserved method entry _VtblGap4_8</summary>
	[SpecialName]
	void _VtblGap4_8();

	/// <summary>
	/// Every argument is marshalled as a VARIANT (UnmanagedType.Struct), so numbers reach the
	/// server boxed. Optional lets callers omit any of them.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall), DispId(21)]
	[return: MarshalAs(UnmanagedType.BStr)]
	string GetString([In, Optional, MarshalAs(UnmanagedType.Struct)] object Row, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Col, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Length, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Page);

	/// <summary>Reserved method entry _VtblGap5_1</summary>
	[SpecialName]
	void _VtblGap5_1();

	/// <summary>
	/// Unlike GetString, Row and Col here are required shorts; only Page is optional.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall), DispId(23)]
	void MoveTo([In] short Row, [In] short Col, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Page);

	/// <summary>Reserved method entry _VtblGap6_1</summary>
	[SpecialName]
	void _VtblGap6_1();

	/// <summary>
	/// Text is required and comes first. The position and page arguments after it are optional
	/// VARIANTs.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall), DispId(26)]
	void PutString([In, MarshalAs(UnmanagedType.BStr)] string Text, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Row, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Col, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Page);

	/// <summary>Reserved method entry _VtblGap7_4</summary>
	[SpecialName]
	void _VtblGap7_4();

	[MethodImpl(MethodImplOptions.InternalCall), DispId(31)]
	void SendKeys([In, MarshalAs(UnmanagedType.BStr)] string Text);

	/// <summary>Reserved method entry _VtblGap8_12</summary>
	[SpecialName]
	void _VtblGap8_12();

	[MethodImpl(MethodImplOptions.InternalCall), DispId(48)]
	short FieldAttribute([In] short Row, [In] short Col);

	/// <summary>
	/// All arguments are required. The enum values travel as their integer constants, so
	/// ATM_AREA_RAWPS passes 12 and ATM_WRAP_OFF passes 2.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall), DispId(49)]
	[return: MarshalAs(UnmanagedType.BStr)]
	string GetStringEx([In] int StartRow, [In] int StartCol, [In] int EndRow, [In] int EndCol, [In] ATM_AREA Area, [In] ATM_WRAP Wrap, [In] int Attr, [In] int Flags);
}

/// <summary>Sessions Collection</summary>
[ComImport, Guid("2E91AFF0-8EBC-11CE-A16C-10005A6155A7"), DefaultMember("Item"), TypeIdentifier]
public interface Sessions
{
	/// <summary>Reserved method entry _VtblGap1_3</summary>
	[SpecialName]
	void _VtblGap1_3();

	/// <summary>
	/// DispId 0 with DefaultMember("Item") makes Item the default member. The key is a VARIANT, so
	/// its type is whatever the caller boxes.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall), DispId(0)]
	[return: MarshalAs(UnmanagedType.IDispatch)]
	object Item([In, MarshalAs(UnmanagedType.Struct)] object session);

	/// <summary>Reserved method entry _VtblGap2_2</summary>
	[SpecialName]
	void _VtblGap2_2();

	/// <summary>
	/// Name is optional. The result is an IDispatch object that callers cast to _Session.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall), DispId(7)]
	[return: MarshalAs(UnmanagedType.IDispatch)]
	object Open([In, Optional, MarshalAs(UnmanagedType.Struct)] object Name);
}

/// <summary>Session Interface</summary>
[ComImport, DefaultMember("Name"), Guid("7FAE9441-C040-11CD-B010-0000C06E6B8A"), TypeIdentifier]
public interface _Session
{
	[DispId(0)]
	string Name { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)]
	[return: MarshalAs(UnmanagedType.BStr)]
	get; }

	[DispId(1)]
	object Application { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
	[return: MarshalAs(UnmanagedType.IDispatch)]
	get; }

	/// <summary>Reserved method entry _VtblGap1_2</summary>
	[SpecialName]
	void _VtblGap1_2();

	/// <summary>
	/// Connected is an int rather than a bool.
	/// </summary>
	[DispId(3)]
	int Connected {
		[MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
		get;
		// The PreserveSig setter swallows failure HRESULTs, as with Screen.Col.
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(3)]
		[param: In]
		set;
	}

	/// <summary>Reserved method entry _VtblGap2_17</summary>
	[SpecialName]
	void _VtblGap2_17();

	/// <summary>
	/// The screen is returned as IDispatch and must be cast to the Screen interface to reach its
	/// members.
	/// </summary>
	[DispId(20)]
	object Screen { [MethodImpl(MethodImplOptions.InternalCall), DispId(20)]
	[return: MarshalAs(UnmanagedType.IDispatch)]
	get; }

	/// <summary>Reserved method entry _VtblGap3_8</summary>
	[SpecialName]
	void _VtblGap3_8();

	[DispId(29)]
	short WindowState {
		[MethodImpl(MethodImplOptions.InternalCall), DispId(29)]
		get;
		// Like the other PreserveSig setters, a failed WindowState change raises no exception.
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(29)]
		[param: In]
		set;
	}

	/// <summary>Reserved method entry _VtblGap4_54</summary>
	[SpecialName]
	void _VtblGap4_54();

	/// <summary>
	/// Options is an optional VARIANT and may be omitted.
	/// </summary>
	[MethodImpl(MethodImplOptions.InternalCall), DispId(73)]
	void CloseEx([In, Optional, MarshalAs(UnmanagedType.Struct)] object Options);
}
}
