/*
 * Translate maps a key to an object; Languages lists cultures.
 */
using System.Collections.Generic;
using System.Globalization;

namespace ObnoTec.Localization
{
	public interface ITranslationProvider
	{
		object Translate(string key);

		IEnumerable<CultureInfo> Languages { get; }
	}
}
