/*
 * Declares an internal enumeration of four action choices, valued zero through three by default.
 */
using System;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Security.Cryptography;
using ObroVik.AddIns.Common.Windows;

namespace ObroVik.AddIns.ValuesConverter
{
	internal enum AdditionalAction
	{
		Convert,
		ConvertAndRemoveLiterals,
		AddUnitName,
		ConvertToCommentWithUnitName
	}
}
