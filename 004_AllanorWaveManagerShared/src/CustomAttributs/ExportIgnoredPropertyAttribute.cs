/*
 * Declares an attribute with no members, usable only as a marker on code.
 */
using System;

namespace Allanor.WaveManager.Shared.CustomAttributs;

internal class ExportIgnoredPropertyAttribute : Attribute
{
}
