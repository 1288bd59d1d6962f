/*
 * Checks that favourites, recent boards and the DisplayIP option survive a save, using a fresh
 * Forum.Load or a fresh ViewerManager to read them back.
 */
using System;
using System.IO;
using Dalledor.Soft.KanbaLib;
using Xunit;

namespace Kanba.Tests
{
    public class SavedDataTests : IDisposable
    {
        /// <summary>
        /// xUnit calls this after each test, so the Data folder under the base directory is removed
        /// and the next run starts with nothing saved.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data"), true);
        }

        [Fact]
        public void FavouritesRecentBoardsAndOptionAreKeptAcrossRuns()
        {
            ViewerManager viewer = new ViewerManager();
            IViewHelper helper = StandIn.CreateHelper("YueduViewer.BaiduTiebaViewer");
            // Gives the forum the helper's ViewerName before anything is saved.
            helper.Forum.ViewerName = helper.ViewerName;
            viewer.ViewHelperList.Add(helper);
            Topic topic = new Topic();
            topic.ID = 612784553;
            topic.Theme = StandIn.BaiduBoard("看吧");

            // The favourite is already readable through Forum.Load before viewer.Save runs. The
            // clone means the test's topic is not the stored object.
            helper.Forum.SaveFavoriteTopic(topic.Clone() as Topic);
            Assert.Equal(612784553, Forum.Load("百度贴吧").TopicFavorites[0].ID);

            helper.Forum.RecentThemeList.Add(topic.Theme);
            viewer.Option.DisplayIP = true;
            // This single Save writes both the option and the recent board list.
            viewer.Save();

            Assert.True(new ViewerManager().Option.DisplayIP);
            Forum saved = Forum.Load("百度贴吧");
            Assert.Equal("看吧", saved.RecentThemeList[0].Name);
            Assert.Equal("看吧", saved.TopicFavorites[0].Theme.Name);
            // A forum that was never saved loads as null, not as an empty forum.
            Assert.Null(Forum.Load("天涯论坛"));
        }
    }
}
