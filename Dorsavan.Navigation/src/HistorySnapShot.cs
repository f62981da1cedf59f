/*
 * Captures one screen state as a serializable value that the history manager clones and compares.
 * That state is the mode, date and time ranges, selected days, users, computers, interval and
 * graph type. Equality compares member by member.
 */
using System;
using System.Linq;
using Talderia.Dorsavan.Data;

namespace Talderia.Dorsavan.Navigation
{
	/// <summary>
	/// Equality ignores SelectedTime unless SelectedInterval is Day.
	/// </summary>
	[Serializable]
	public class HistorySnapShot : IEquatable<HistorySnapShot>
	{
		// Main
		public EScreenMode MainScreenMode { get; set; }

		public DateTime From { get; set; }
		public DateTime To { get; set; }

		public TimeSpan FromTime { get; set; }
		public TimeSpan ToTime { get; set; }
		public TimeSpan? SelectedTime { get; set; }

		public EDayOfWeek SelectedDays { get; set; }

		public UserList SelectedUsers { get; set; }
		public ComputerList SelectedComputers { get; set; }

		public ESelectedInterval SelectedInterval { get; set; }

		public EGraphType GraphType { get; set; }

		public HistorySnapShot()
		{
			// Fresh snapshots start with empty lists, which Equals relies on because SequenceEqual
			// throws on a null list.
			this.SelectedUsers = new UserList();
			this.SelectedComputers = new ComputerList();
		}

		/// <summary>
		/// Reached only through IEquatable&lt;HistorySnapShot&gt;, as in HistoryManager's generic
		/// comparison, while object.Equals stays reference equality. SelectedTime counts only when
		/// this interval is Day, so two Week snapshots differing only in SelectedTime are equal.
		/// Lists must match in order, so users [1,2] and [2,1] differ.
		/// </summary>
		bool IEquatable<HistorySnapShot>.Equals(HistorySnapShot other)
		{
			return
				(this.MainScreenMode == other.MainScreenMode &&
				this.From == other.From &&
				this.To == other.To &&
				this.FromTime == other.FromTime &&
				this.ToTime == other.ToTime &&
				(this.SelectedInterval != ESelectedInterval.Day || (this.SelectedInterval == ESelectedInterval.Day && this.SelectedTime == other.SelectedTime)) &&
				this.GraphType == other.GraphType &&
				this.SelectedDays == other.SelectedDays &&
				this.SelectedInterval == other.SelectedInterval &&
				this.SelectedUsers.SequenceEqual(other.SelectedUsers) &&
				this.SelectedComputers.SequenceEqual(other.SelectedComputers));
		}
	}
}
