/*
 * Plays an SGF game as timed media, where each node has a StartTime and a Duration counted in
 * tenths of a second and the total comes from Game.TotalDuration. OnUpdate is called repeatedly
 * with elapsed time, advances _CurrentPosition, and when it reaches the next node's start calls
 * GotoNext on the manager and starts that node's sound. Seeking through CurrentPosition, a jump
 * raised by the manager (OnInva) or 返回主谱 realigns the position, the sound offset through
 * JumpToCore and the sprite animation progress through DoDrag正在显示的图像动画. OnNext rebuilds 正在显示的图像,
 * which holds for each sprite name its current property texts, animated ones prefixed with their
 * start time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelsaVo.Sgf;
using BelsaVo.Wf;

namespace BelsaVo.Svg.Wq
{
    /// <summary>单个手数的弈动元素</summary>
    /// <remarks>实现IPlayCommmand里的播放控制命令</remarks>
    public class WcPlayElm : BoardElm, IUpdate
    {
        /// <summary>
        /// Multiplies elapsed time in OnUpdate; Play and Stop reset it to 1, Play2X sets 2.
        /// </summary>
        private int 播放倍速 = 1;//默认是1，可选2
        /// <summary>
        /// The node whose sound is current; null when no sound should be paused, resumed or
        /// replayed.
        /// </summary>
        private SgfNode playingSndNode;//表示正在播放的音频
        /// <summary>
        /// Kept as float so small elapsed amounts add up; the public getter truncates it.
        /// </summary>
        private float _CurrentPosition;//进度条的位置

        #region IPlayCommmand

        /// <summary>当前是否正在播放</summary>
        public virtual bool IsPlaying { get; protected set; }

        /// <summary>当前是否处于暂停状态</summary>
        public bool IsPause { get; private set; }

        /// <summary>媒体播放进度条；即到现在为止，相当于从开始算起，有几个十分之一秒了</summary>
        public int CurrentPosition
        {
            get { return (int)_CurrentPosition; }
            set
            {
                // Values above Duration are clamped to it; JumpTo runs before the field is updated
                // because it compares against the old position.
                var v = value > this.Duration ? this.Duration : value;
                JumpTo(v);
                _CurrentPosition = v;
                DoDrag正在显示的图像动画();
            }
        }

        /// <summary>整个媒体时长（以十分之一秒为单位）</summary>
        public int Duration { get; private set; }

        /// <summary>媒体播放完毕后调用的回调函数</summary>
        public event Action Ending;

        public void Play()
        {
            IsPlaying = true;
            IsPause = false;
            播放倍速 = 1;

            //判断Position=全局.TotalDuration ,是则定位到 0，实现  reset_if_end 功能
            if (_CurrentPosition == this.Duration) Mng.DoInva(Game.Root);

            if (playingSndNode != null)
                Page.Snd.SpeakItem(Page.Res.Read8<ResSndItem>((Res8)playingSndNode.Snd));
        }

        public void Play2X()
        {
            IsPlaying = true;
            IsPause = false;
            播放倍速 = 2;
        }

        public void Stop()
        {
            播放倍速 = 1;
            IsPlaying = false;
            IsPause = false;
            // Only Stop halts the speaker outright; Pause and Resume touch it only when a sound
            // node is set.
            Page.Snd.Stop();
        }

        public void Pause()
        {
            IsPlaying = false;
            IsPause = true;
            if (playingSndNode != null)
                Page.Snd.Speaker.Pause();
        }

        public void Resume()
        {
            IsPlaying = true;
            IsPause = false;
            if (playingSndNode != null)
                Page.Snd.Speaker.Resume();
        }

        #endregion

        public WcPlayElm()
        {
        }

        NameCollection<NameCollection<string>> 正在显示的图像;
        public override void OnInit(SeqMng mng)
        {
            base.OnInit(mng);

            IsPlaying = false;
            IsPause = false;

            正在显示的图像 = new NameCollection<NameCollection<string>>();
            _CurrentPosition = 0;
            // Taken once here and refreshed in OnNext whenever the manager reports a modification.
            this.Duration = Game.TotalDuration;

            if (Node.HasSnd) //第一手、最后一手、最后一个序列的第1手【有Snd的手数的开始时间】
                playingSndNode = Node;
            else
                playingSndNode = null;
        }
        public override void OnInva(InvaOpt opt)
        {
            base.OnInva(opt);

            // Variation nodes are off the timeline, so the position is left where it was.
            if (Node.InVariation) return;

            var pos = Node.StartTime;

            JumpToCore(pos);
            _CurrentPosition = pos;
            DoDrag正在显示的图像动画();
        }

        /// <summary>新的一手棋的图像处理</summary>
        private void Create正在显示的图像()
        {
            var pic = Node.Prop<SgfPic>();
            if (pic == null) return;

            foreach (var s in pic.Sprites)
            {
                // A sprite marked for disposal drops its whole entry and adds nothing.
                if (s.IsDispose)
                {
                    正在显示的图像.Remove(s.Name);
                    continue;
                }

                var sprite = 正在显示的图像[s.Name];
                if (sprite == null)
                {
                    sprite = new NameCollection<string>();
                    正在显示的图像.Add(s.Name, sprite);
                }
                foreach (var sp in s)
                {
                    // Animated properties are stored as "start#text", e.g. "35#..." for a node
                    // starting at 35, which DoDrag splits back apart.
                    var val = sp.IsAnimation ? Node.StartTime + "#" + sp.SgfText : sp.SgfText;
                    // A property with the same FullName is overwritten, so the latest node's value
                    // wins.
                    if (sprite.ContainsKey(sp.FullName)) sprite[sp.FullName] = val;
                    else sprite.Add(sp.FullName, val);
                }
            }
        }

        public virtual void OnUpdate(float elapsed)
        {
            if (!IsPlaying || Node.InVariation)//以前：InVariation贴片的时候，'=1手'图标里和小播放区里的手数无法联动，播区里不进时间
                return;

            // Example: elapsed 0.05 at double speed adds 0.05 × 10 × 2 = 1 tenth.
            _CurrentPosition += elapsed * 10 * 播放倍速;//此方法是被【连续调用】的

            var curr = Node;
            var next = Node.Next;

            if (next == null)//IF最后一手，那么根据自身持续时间+自身时长，判断是否播放完毕
            {
                //当已经播放完最后一手的结束时间时，就是播放结束了，不再需要继续后续的操作。
                if (_CurrentPosition >= curr.StartTime + curr.Duration)
                {
                    // Clamped to the end time so Play can detect the end and restart from the
                    // root.
                    _CurrentPosition = curr.StartTime + curr.Duration;
                    this.Stop();
                    Ending?.Call();
                }
            }
            else//先 switch到 next.StartTime时刻上，然后再播放一小会（elapsed的长度的时间）
            {
                // At most one node is stepped per update, so after a large elapsed value later
                // calls catch up one node at a time.
                if (_CurrentPosition >= next.StartTime)
                {
                    Mng.GotoNext(Node.Next);
                    if (next.Snd != null)
                    {
                        playingSndNode = next;
                        Page.Snd.SpeakItem(Page.Res.Read8<ResSndItem>((Res8)playingSndNode.Snd));
                    }
                }
            }
        }

        private void JumpTo(float position)
        {
            if (position == _CurrentPosition) return;

            // Moving backwards restarts from the root and then walks forward to the target.
            if (position < _CurrentPosition)
                Mng.DoInva(Node.Game.Root);

            var node = Node;
            // Walks forward while the current node ends before the target; each GotoNext moves the
            // manager and calls OnNext here.
            while (node.StartTime + node.Duration < position)
            {
                node = Node.Next;
                Mng.GotoNext(Node.Next);
            }

            JumpToCore(position);
        }

        /// <summary>按当前进度设置正在显示的图像的动画进度</summary>
        private void DoDrag正在显示的图像动画()
        {
            foreach (var n in 正在显示的图像.Keys)
            {
                foreach (var p in 正在显示的图像[n].Keys)
                {
                    var content = 正在显示的图像[n][p];
                    // Values without '#' are not animated and need no progress.
                    if(!content.Contains("#"))
                        continue;

                    var ss = content.Split('#');
                    var startTime = int.Parse(ss[0]);

                    var prop = new SgfPic.Sprite.Prop(ss[1]);
                    //动画对象
                    var jvgElm = Pic.ById(n);
                    jvgElm = prop.SubSpriteName == null ? jvgElm : jvgElm.ById(prop.SubSpriteName);//转到子图像动画类

                    //动画已经过去多久时间了
                    var dur = 0;
                    // Example: start 20 and DurF 1.5 give a 15-tenth animation; position 30 sets
                    // progress 10, while 40 caps it at 15.
                    if (_CurrentPosition >= (startTime + prop.DurF * 10))
                    {
                        //已经过了一个动画的时长
                        dur = (int)(prop.DurF * 10);
                    }
                    else
                    {
                        dur = (int)_CurrentPosition - startTime;
                    }

                    // X, Y and L drive the move manager, S scale, R rotation and V fade; an
                    // element lacking that manager is skipped.
                    switch (prop.Name)
                    {
                        case "X":
                        case "Y":
                        case "L":
                            var move = jvgElm.Managements.FirstOrDefault(m => m is MoveManager) as MoveManager;
                            if (move != null) ((ISetDuration)move).SetDuration(dur);
                            break;
                        case "S":
                            var scale = jvgElm.Managements.FirstOrDefault(m => m is ScaleManager) as ScaleManager;
                            if (scale != null) ((ISetDuration)scale).SetDuration(dur);
                            break;
                        case "R":
                            var rotate = jvgElm.Managements.FirstOrDefault(m => m is RotateManager) as RotateManager;
                            if (rotate != null) ((ISetDuration)rotate).SetDuration(dur);
                            break;
                        case "V":
                            var fade = jvgElm.Managements.FirstOrDefault(m => m is FadeManager) as FadeManager;
                            if (fade != null) ((ISetDuration)fade).SetDuration(dur);
                            break;
                        default:
                            //未知的动画类型
                            Gbl.Break();
                            break;
                    }
                }
            }//foreach n
        }

        /// <summary>进入主变化的起点</summary>
        public void 返回主谱()
        {
            if (!Node.InVariation) return;

            var node = Node;

            //找到当前变化图所在的 主谱位置和时间
            while (!node.Is变化图的第一手) node = node.Prev;
            node = node.Prev;

            var pos = node.StartTime;

            if (Node != node) Mng.DoInva(node);
            JumpToCore(pos);
            _CurrentPosition = pos;
            DoDrag正在显示的图像动画();
        }

        private void JumpToCore(float position)
        {
            //找到最靠近的上一个snd节点
            var node = Node;
            // Finds the nearest earlier node with a sound, stopping at the root.
            while (!node.HasSnd && !node.IsRoot)
                node = node.Prev;

            //找到了上一个snd节点
            if (node.HasSnd)
            {
                playingSndNode = node;

                var res = Page.Res.Read8<ResSndItem>((Res8)playingSndNode.Snd);
                if (res.Data.HasError) return;

                // Example: sound node start 50 and position 62 give 12, so the sound position
                // becomes 1200; outside the sound's length playingSndNode is cleared and no sound
                // is resumed.
                var dura = position - playingSndNode.StartTime;
                if (dura >= 0 && dura < res.Data.Duration10)
                {
                    res.Data.CurrentPosition = (int)(dura * 100);
                }
                else//超出了其范围
                {
                    playingSndNode = null;
                }
            }
        }

        #region IReceiveNext
        /// <summary>播放器中进度条的指示位置，这里是实时计算：当前节点的开始时间＋已经过的时间（用Position属性实时反应出已经播放的时间）就是接下来该在子节点停留的时间</summary>
        public override void OnNext(SgfNode next = null)
        {
            // When not playing, the position snaps to the new node's start; while playing OnUpdate
            // has already moved it.
            if (!IsPlaying && next != null) _CurrentPosition = next.StartTime;

            //如果有修改，更新Duration
            if (Mng.IsModified) this.Duration = this.Game.TotalDuration;

            // After the base handling, the node's SgfPic is merged into 正在显示的图像.
            base.OnNext(next);
            //处理当前手数的图像
            Create正在显示的图像();
        }
        #endregion
    }
}
