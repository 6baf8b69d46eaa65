/*
 * Tracks a player's progress per level in a dictionary keyed by level name and answers
 * chapter-completion questions from it. IncrementStageTryCount creates the stage and difficulty
 * entries the first time they are needed. The query methods read each chapter's level list from
 * PropertyManager's chapter sheet. They count a level as cleared when its entry for that
 * difficulty exists and has a ClearCount above zero.
 */
using System.Collections.Generic;
using System.Linq;

namespace Forest
{
	public static class StageClearInfoDictionaryExtension
	{
		public static void IncrementStageTryCount(this Dictionary<string, StageClearInfo> self, string levelName, Difficulty difficulty)
		{
			StageClearInfo stageClearInfo = null;
			if (!self.TryGetValue(levelName, out stageClearInfo)) {
				stageClearInfo = new StageClearInfo(levelName);
				self.Add(levelName, stageClearInfo);
			}

			var levelClearInfo = stageClearInfo.GetLevelClearInfo(difficulty);
			// On the first try at this difficulty the new entry starts at TryCount 1 instead of
			// being created at 0 and then incremented; later tries add one.
			if (levelClearInfo == null) {
				levelClearInfo = new LevelClearInfo();
				levelClearInfo.TryCount = 1;
				stageClearInfo.SetLevelClearInfo(difficulty, levelClearInfo);
			} else {
				levelClearInfo.TryCount++;
			}
		}

		public static bool TestChapterCleared(this Dictionary<string, StageClearInfo> self, int chapter, Difficulty difficulty = Difficulty.Normal)
		{
			var chapterPropertyInfo = PropertyManager.Instance.ChapterPropertySheet.Records[chapter];
			// All returns true for a chapter whose level list is empty, so such a chapter counts
			// as cleared.
			return chapterPropertyInfo.levels.All(level => self.ContainsKey(level) && self[level].GetLevelClearInfo(difficulty) != null && self[level].GetLevelClearInfo(difficulty).ClearCount > 0);
		}

		public static int CountClearedChapters(this Dictionary<string, StageClearInfo> self, Difficulty difficulty = Difficulty.Normal)
		{
			return PropertyManager.Instance.ChapterPropertySheet.Records.Count(q => self.TestChapterCleared(q.chapter, difficulty));
		}

		public static int CountClearedChaptersAll(this Dictionary<string, StageClearInfo> self)
		{
			// Adds up the per-difficulty counts, so one chapter can add up to 3. With 5 chapters
			// cleared on Normal, 2 on Hard and none on Hell, the result is 7.
			return PropertyManager.Instance.ChapterPropertySheet.Records.Count(q => self.TestChapterCleared(q.chapter, Difficulty.Normal)) +
				   PropertyManager.Instance.ChapterPropertySheet.Records.Count(q => self.TestChapterCleared(q.chapter, Difficulty.Hard)) +
				   PropertyManager.Instance.ChapterPropertySheet.Records.Count(q => self.TestChapterCleared(q.chapter, Difficulty.Hell));
		}

		public static int CountLevelCleared(this Dictionary<string, StageClearInfo> self, int chapter, Difficulty difficulty = Difficulty.Normal)
		{
			var chapterPropertyInfo = PropertyManager.Instance.ChapterPropertySheet.Records[chapter];
			return chapterPropertyInfo.levels.Count(level => self.ContainsKey(level) && self[level].GetLevelClearInfo(difficulty) != null && self[level].GetLevelClearInfo(difficulty).ClearCount > 0);
		}
	}

}
