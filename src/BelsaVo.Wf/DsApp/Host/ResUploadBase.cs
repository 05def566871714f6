/*
 * Abstract base for an uploadable resource, holding its resource id, an optional dotted key that
 * marks it as a system resource, and a comment.
 */
using System;

namespace BelsaVo
{
    public abstract class ResUploadBase
    {
        /// <summary>
        /// 资源ID
        /// </summary>
        public Res8 Id { get; protected set; }
        /// <summary>
        /// RKey的名称部分
        /// </summary>
        public string 名称部分 => RKey?.Split('.')[1];

        /// <summary>
        /// A non-null key marks a system resource, and 名称部分 is its second dot-separated segment,
        /// e.g. "a.b.c" gives "b".
        /// </summary>
        public string RKey;
        /// <summary>
        /// 文件注释
        /// </summary>
        public string Comment;
        public bool Is系统资源 => RKey != null;

        public Res8.Type Type => Id.ResType;
        public bool Is文本 => this is ResUploadText;
    }
}
