/*
 * Observable, serializable collection of user Id values, either built from User objects or
 * replaced through Set; each change raises collection-change notifications.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Talderia.Dorsavan.Data;

namespace Talderia.Dorsavan.Navigation
{
	[Serializable]
	public class UserList : ObservableCollection<long>
	{
		public UserList()
			: base()
		{
		}

		public UserList(List<User> users)
		{
			if(users == null)
				throw new ArgumentNullException("users");

			foreach (var user in users)
				this.Add(user.Id);
		}

		public void Sort()
		{
			// Sort copies, sorts, then clears and re-adds, so observers see one Reset followed by
			// one Add per item.
			var list = new List<long>(this.Items);
			list.Sort();
			this.Clear();
			this.AddRange(list);
		}

		public void AddRange(IEnumerable<long> items)
		{
			if(items == null)
				throw new ArgumentNullException("items");

			foreach(var item in items)
				this.Add(item);
		}

		public void Set(IEnumerable<long> items)
		{
			if(items == null)
				throw new ArgumentNullException("items");

			this.Clear();
			this.AddRange(items);
		}
	}
}
