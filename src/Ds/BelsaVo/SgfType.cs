namespace BelsaVo
{
    /// <summary>
    /// Sgf 内容分类。名称首字母为项目（W 围棋、X 中象、Y 国象、V 非棋类），其余为类别；
    /// 值 % 100 >= 10 表示故事类内容。
    /// </summary>
    public enum SgfType
    {
        Unknown = 0,

        W棋谱 = 101, W课件, W复盘, W局面, W题目, W对局,
        W故事 = 110, W棋道, W儿歌, W知识题, W视频, W成语, W弟子规,

        X棋谱 = 701, X课件, X复盘, X局面, X题目, X对局,
        X故事 = 710, X棋道, X儿歌, X知识题, X视频,

        Y棋谱 = 301, Y课件, Y复盘, Y局面, Y题目, Y对局,
        Y故事 = 310, Y棋道, Y儿歌, Y知识题, Y视频, Y成语,

        V历史兵法 = 510, V动物兵法, V弟子规, V知识题, V视频, V成语,
    }
}
