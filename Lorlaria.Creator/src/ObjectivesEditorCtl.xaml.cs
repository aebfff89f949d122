using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Lorlaria.Data;

namespace Lorlaria.Creator
{
	/// <summary>
	/// Edits the objectives of Exam.Current in place: groups of objectives, two levels deep, that
	/// questions are filed under by ID.
	/// </summary>
	public partial class ObjectivesEditorCtl : UserControl
	{
		/// <summary>
		/// Groups deleted here; Save leaves them out. Objectives go from their group at once.
		/// </summary>
		readonly List<Guid> DeletedGroups = new List<Guid>();
		bool IsLoading;

		public ObjectivesEditorCtl()
		{
			InitializeComponent();
		}

		private void ObjectivesEditorCtl_Loaded(object sender, RoutedEventArgs e)
		{
			if (Exam.Current != null)
				LoadTree();
		}

		void LoadTree()
		{
			ObjectivesTree.Items.Clear();
			foreach (Objective group in Exam.Current.Objectives.Items.Where(o => !DeletedGroups.Contains(o.ID)))
			{
				TreeViewItem groupItem = new TreeViewItem { Header = group.Description, Tag = group, IsExpanded = true };
				foreach (Objective objective in group.Items)
					groupItem.Items.Add(new TreeViewItem { Header = objective.Description, Tag = objective });
				ObjectivesTree.Items.Add(groupItem);
			}
		}

		Objective SelectedObjective
		{
			get { return ObjectivesTree.SelectedItem != null ? (Objective)((TreeViewItem)ObjectivesTree.SelectedItem).Tag : null; }
		}

		private void AddGroupButton_Click(object sender, RoutedEventArgs e)
		{
			Objective group = new Objective { Description = "New objective group" };
			Exam.Current.Objectives.SaveObjective(group);
			Exam.Current.Objectives.Reload();
			Edited();
		}

		private void AddObjectiveButton_Click(object sender, RoutedEventArgs e)
		{
			// The new objective goes into the selected group, or the group of the selected objective.
			Objective group = SelectedObjective;
			if (group == null)
				return;
			if (group.Owner != null)
				group = (Objective)group.Owner;
			Objective objective = new Objective { Description = "New objective", Owner = group };
			group.Items.Add(objective);
			Exam.Current.Objectives.SaveObjective(objective);
			Exam.Current.Objectives.SaveObjective(group);
			Edited();
		}

		private void DeleteButton_Click(object sender, RoutedEventArgs e)
		{
			Objective objective = SelectedObjective;
			if (objective == null)
				return;
			if (objective.Owner != null)
			{
				((Objective)objective.Owner).Items.Remove(objective);
				Exam.Current.Objectives.SaveObjective((Objective)objective.Owner);
			}
			else
				DeletedGroups.Add(objective.ID);
			Edited();
		}

		private void ObjectivesTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			IsLoading = true;
			DescriptionBox.Text = SelectedObjective != null ? SelectedObjective.Description : "";
			DescriptionBox.IsEnabled = SelectedObjective != null;
			IsLoading = false;
		}

		private void DescriptionBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (IsLoading || SelectedObjective == null)
				return;
			SelectedObjective.Description = DescriptionBox.Text;
			((TreeViewItem)ObjectivesTree.SelectedItem).Header = DescriptionBox.Text;
			Exam.Current.Objectives.SaveObjective(SelectedObjective);
			Exam.Current.NeedSave = true;
		}

		void Edited()
		{
			Exam.Current.NeedSave = true;
			LoadTree();
		}

		/// <summary>
		/// Writes the objectives of Exam.Current as they stand now, those an import added too, less
		/// the groups deleted here, into a fresh objectives database for Exam.Flush to write. IDs
		/// stay, so questions keep their objectives.
		/// </summary>
		public void Save()
		{
			Objectives objectives = Exam.Current.Objectives;
			Objective[] groups = objectives.Items.Where(o => !DeletedGroups.Contains(o.ID)).ToArray();
			objectives.Clear();
			foreach (Objective group in groups)
			{
				Objective groupCopy = new Objective(group.ID) { Description = group.Description };
				foreach (Objective objective in group.Items)
				{
					Objective copy = new Objective(objective.ID) { Description = objective.Description, Owner = groupCopy };
					groupCopy.Items.Add(copy);
					objectives.SaveObjective(copy);
				}
				objectives.SaveObjective(groupCopy);
			}
			objectives.Reload();
			DeletedGroups.Clear();
			if (IsLoaded)
				LoadTree();
		}

		/// <summary>
		/// Forgets the tree when the editor closes.
		/// </summary>
		public void Clear()
		{
			ObjectivesTree.Items.Clear();
			DeletedGroups.Clear();
		}
	}
}
