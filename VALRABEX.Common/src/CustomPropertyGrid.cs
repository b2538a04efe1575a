namespace VALRABEX.Common {
	using System;
	using System.Collections;
	using System.Windows.Forms;

	/// <summary>
	/// Custom property grid that allows to switch between active properties by TAB pressing
	/// </summary>
	public class CustomPropertyGrid : PropertyGrid 
	{
		public CustomPropertyGrid() {
			Refresh();
		}

		private bool expandOnTab = true;

		/// <summary>
		/// If true - expand property item on TAB pressing, collapse otherwise
		/// </summary>
		public bool ExpandOnTab {
			get { return expandOnTab;}
			set { expandOnTab = value;}
		}

		protected override void OnPropertyValueChanged(PropertyValueChangedEventArgs e) {
			base.OnPropertyValueChanged(e);
		}

		//Route Tab & Shift-Tab keys to PropertyGrid
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Only plain Tab and Shift+Tab are routed; with Ctrl or Alt also held, keyData differs
			// and the key goes to the base handler.
			if (keyData == Keys.Tab || keyData == (Keys.Tab | Keys.Shift))
			{
				GridItem vRoot, vStart;
				ArrayList vItems = new ArrayList();

				//Navigate through the parents to get the root parent
				vStart = SelectedGridItem;
				// Empty-bodied loop: it climbs Parent links until it reaches the top item, so the
				// tab list covers the whole grid and not just one category.
				for (vRoot = SelectedGridItem; vRoot != null && vRoot.Parent != null; vRoot = vRoot.Parent) ;

				//Get a recussive tabbable item list
				if (vRoot != null)
					AddExpandedItems(vRoot, vItems);

				//Select the next or prior property
				if (vStart != null && vItems.Count > 0) {
					//Navigate through all items to get the current index
					int vSelectedIndex = vItems.IndexOf(vStart); 

					//Navigate backwards if the user pressed shift-tab
					if ((keyData & Keys.Shift) == Keys.Shift) {
						vSelectedIndex--;

						// Shift+Tab on the first item wraps to the last one.
						if (vSelectedIndex < 0)
							vSelectedIndex = vItems.Count - 1;

						SelectedGridItem = (GridItem)vItems[vSelectedIndex];

						// Moving backwards collapses the item just reached if it has children;
						// forward movement expands it.
						if (expandOnTab && SelectedGridItem.GridItems.Count > 0)
							SelectedGridItem.Expanded = false;
					}
					else {
						vSelectedIndex++;

						// Tab past the last item wraps to the first.
						if (vSelectedIndex >= vItems.Count)
							vSelectedIndex = 0;

						SelectedGridItem = (GridItem)vItems[vSelectedIndex];

						if (expandOnTab && SelectedGridItem.GridItems.Count > 0)
							SelectedGridItem.Expanded = true;
					}

					// Returning true marks the key as handled, so the form does not move focus out
					// of the grid.
					return true;
				}
			}
			return base.ProcessCmdKey (ref msg, keyData);
		}

		/// <summary>
		/// Walks only expanded branches, so children of collapsed items are never tab stops. Items
		/// without a PropertyDescriptor, such as category headers, are skipped as stops but their
		/// children are still visited.
		/// </summary>
		private void AddExpandedItems(GridItem parent, IList items) {
			if (parent.PropertyDescriptor != null)
				items.Add(parent);

			if (parent.Expanded) {
				foreach (GridItem child in parent.GridItems)
					AddExpandedItems(child, items);
			}
		}
	}
}
