// Data model of the forum stand-in: boards, topics and posts read from forums.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace ForumServer
{
    public class ForumData
    {
        public List<Board> Baidu;
        public List<Board> TianYa;
        public List<Board> Mop;

        public static ForumData Load(string path)
        {
            JsonSerializerOptions options = new JsonSerializerOptions();
            options.IncludeFields = true;
            options.PropertyNameCaseInsensitive = true;
            return JsonSerializer.Deserialize<ForumData>(File.ReadAllText(path), options);
        }
    }

    public class Board
    {
        public string Name;
        public string Layout;
        public string Code;
        public List<ForumTopic> Topics;
    }

    public class ForumTopic
    {
        public int Id;
        public string Kind;
        public string Title;
        public int Clicks;
        /// <summary>
        /// 数据之后再生成的回复数
        /// </summary>
        public int Filler;
        public List<Post> Posts;

        /// <summary>
        /// 全部帖子：第一个是主题帖，之后按楼层
        /// </summary>
        public List<Post> AllPosts()
        {
            List<Post> list = new List<Post>(Posts);
            Post last = Posts[Posts.Count - 1];
            // Replies past the stored posts are generated: authors repeat the stored ones, times
            // step one minute apart, and the text only names the floor.
            for (int i = 1; i <= Filler; i++)
            {
                Post post = new Post();
                post.Author = Posts[i % Posts.Count].Author;
                post.Time = last.Time.AddMinutes(i);
                post.Text = string.Format("第{0}楼的回复。", Posts.Count + i);
                list.Add(post);
            }
            return list;
        }
    }

    public class Post
    {
        public string Author;
        public DateTime Time;
        public string Text;
        public string Image;
    }
}
