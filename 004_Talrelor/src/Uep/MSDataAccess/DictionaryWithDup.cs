/*
 * Maps Guids to stream export items and carries a separate string-keyed map, allocated empty at
 * construction.
 */
using System;
using System.Collections.Generic;

namespace Talrelor.Uep.MSDataAccess
{
    internal class DictionaryWithDup : Dictionary<Guid, UepStreamExportItem>
	{
		internal Dictionary<string, UepStreamExportItem> duplicates;

		internal DictionaryWithDup()
		{
			duplicates = new Dictionary<string, UepStreamExportItem>();
		}
	}
}
