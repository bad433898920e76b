using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
	/// <summary>
	/// The Guid and TypeIdentifier let this embedded interface stand for Excel's Workbooks type, so
	/// the Guid must not change. On Open, DispId(1923) and LCIDConversion(15) must match Excel's
	/// own definition: the locale is passed as an extra argument after the fifteen declared ones.
	/// Each optional object is marshalled as a VARIANT.
	/// </summary>
	[ComImport]
	[Guid("000208DB-0000-0000-C000-000000000046")]
	[DefaultMember("_Default")]
	[TypeIdentifier]
	public interface Workbooks : IEnumerable
	{
		/// <param name="Filename">Lokalizacja pliku
		/// <para>Type: System.String</para></param>
		/// <param name="UpdateLinks">Linki</param>
		/// <param name="ReadOnly">Tryb odczytu</param>
		/// <param name="Format">Format</param>
		/// <param name="Password">Hasło</param>
		/// <param name="WriteResPassword">Hasło do odczytu</param>
		/// <param name="IgnoreReadOnlyRecommended">Czy ignorowac tryb odczytu</param>
		/// <param name="Origin">Wymiar</param>
		/// <param name="Delimiter">Separator/Delimiter pliku</param>
		/// <param name="Editable">Tryb edycji</param>
		/// <param name="Notify">Czy powiadamiać</param>
		/// <param name="Converter">Convertera</param>
		/// <param name="AddToMru">Czy dodać do Mru</param>
		[DispId(1923)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[LCIDConversion(15)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Workbook Open([In][MarshalAs(UnmanagedType.BStr)] string Filename, [In][Optional][MarshalAs(UnmanagedType.Struct)] object UpdateLinks, [In][Optional][MarshalAs(UnmanagedType.Struct)] object ReadOnly, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Format, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Password, [In][Optional][MarshalAs(UnmanagedType.Struct)] object WriteResPassword, [In][Optional][MarshalAs(UnmanagedType.Struct)] object IgnoreReadOnlyRecommended, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Origin, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Delimiter, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Editable, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Notify, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Converter, [In][Optional][MarshalAs(UnmanagedType.Struct)] object AddToMru, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Local, [In][Optional][MarshalAs(UnmanagedType.Struct)] object CorruptLoad);
	}
}
