/*
 * Serializable list of computer Id values, either filled from Computer objects or replaced
 * wholesale through Set; HistorySnapShot holds one as its selected-computer filter.
 */
using System;
using System.Collections.Generic;
using Talderia.Dorsavan.Data;

namespace Talderia.Dorsavan.Navigation
{
	[Serializable]
	public class ComputerList : List<long>
	{
		public ComputerList()
			: base()
		{
		}

		public ComputerList(List<Computer> computers)
		{
			if(computers == null)
				throw new ArgumentNullException("computers");

			foreach(var computer in computers)
				this.Add(computer.Id);
		}

		public void Set(IEnumerable<long> items)
		{
			if(items == null)
				throw new ArgumentNullException("items");

			// Clearing first makes Set a replacement rather than an append, and null input throws
			// before the current contents are touched.
			this.Clear();
			this.AddRange(items);
		}
	}
}
