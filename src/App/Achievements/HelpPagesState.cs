/*
 * Pages through help text stored as numbered localization entries. On first entry it counts pages
 * by probing keys made of the topic label's qualified id plus .Page0, .Page1 and so on, until one
 * is missing or empty. The count is kept for later entries. Both buttons share one handler, which
 * steps the page and clamps it to the valid range.
 */
using App.Flow;
using App.Globals;
using Magic.Gui.Unity.Controls;

namespace App.Achievements {
	public class HelpPagesState: HelpScreen {
		public Button           ButtonNextPage;
		public Button           ButtonPrevPage;
		public Label            LabelTopic;
		public Text             TextHelp;
		private int             currentPage    = 0;
		private int             pageCount      = 0;

		public
		override void OnEnter() {
			base.OnEnter();

			ButtonNextPage.OnClick = OnPageButtonClicked;
			ButtonPrevPage.OnClick = OnPageButtonClicked;
			// Counting runs only while pageCount is still zero, so a topic with no pages is probed
			// again on every entry.
			if(pageCount == 0) {
				bool found = false;
				int i = 0;
				while(!found) {
					string key = "" + LabelTopic.GetQualifiedId() + ".Page" + i++;
					string text = Localization.GetOrDefault(key, string.Empty);
					if(string.IsNullOrEmpty(text)) {
						break;
					}
					pageCount++;
				}
			}
			if(pageCount > 0) {
				currentPage = 0;
				ShowPage();
			}
		}

		void OnPageButtonClicked(Button button) {
			// Any button other than the next button counts as previous.
			currentPage += (button != ButtonNextPage) ? -1 : +1;
			// Clamps to 0..pageCount-1; with 3 pages, next on page 2 gives 3, which is clamped
			// back to 2.
			currentPage = (currentPage < pageCount) ? currentPage : pageCount - 1;
			currentPage = (currentPage >= 0) ? currentPage : 0;
			ShowPage();
		}

		void ShowPage() {
			LabelTopic.SetText(Localization.Get("" + LabelTopic.GetQualifiedId() + ".Page" + currentPage));
			TextHelp.SetText(Localization.Get("" + TextHelp.GetQualifiedId() + ".Page" + currentPage));
			// Each button is enabled only where a neighbouring page exists.
			ButtonPrevPage.SetEnabled(currentPage - 1 >= 0);
			ButtonNextPage.SetEnabled(currentPage + 1 < pageCount);
		}
	}
}
