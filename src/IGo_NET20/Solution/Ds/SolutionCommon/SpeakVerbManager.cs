/*
 * Turns a scripted speak step into an action and continues the script through the callback once it
 * finishes. Sleep waits, and the text verbs show a prompt on Page and then play a matching sound
 * resource or speak the text. The resource verbs take "key,display text" and load the key. 题目错误
 * shows an error and calls the callback at once. GblRes2.Is使用新资源方式 picks between two resource
 * lookups, the GblRes2 reader or GblRes with Page.Snd loaders.
 */
using System;
using System.Linq;
using ResStream = System.IO.Stream;

namespace BelsaVo.Sgf.Wq {
    public class SpeakVerbManager {
        private PageMngBase Page;

        public SpeakVerbManager(PageMngBase page) {
            this.Page = page;
        }

        /// <summary>
        /// 播放文字或声音资源，播放完毕后进入下一步动作
        /// </summary>
        public void Speak(SpeakVerb v, string text, System.Action callback) {
            switch (v) {
                case SpeakVerb.Sleep:
                    // The text is seconds, so "1.5" waits 1500 ms before the callback, and
                    // non-numeric text makes float.Parse throw.
                    Mts.Sleep((int)(1000 * float.Parse(text)), callback);
                    break;
                case SpeakVerb.Text:
                    SpeakCore(text, callback);
                    break;
                case SpeakVerb.Text允许劫:
                    SpeakCore(text, text + "(允许劫)", callback);
                    break;
                case SpeakVerb.Rk:
                    SpeakRk(text, callback);
                    break;
                case SpeakVerb.Rk允许劫:
                    SpeakRk允许劫(text, callback);
                    break;
                case SpeakVerb.题目错误:
                    // Drops one trailing full-width comma, since the message format already puts
                    // one after the inserted text.
                    if (text.EndsWith("，")) text = text.Substring(0, text.Length - 1);
                    string msg = string.Format("题目摆放规则不正确，{0}，请咨询该题目内容的提供者以解决此问题", text);
                    Page.Error(msg);
                    Gbl.Call(callback);
                    break;
                case SpeakVerb.走子非法:
                    SpeakCore("这里不能走棋！", callback);
                    break;
                case SpeakVerb.走子离题:
                    SpeakCore("这步棋离题了，再想一下！", callback);
                    break;
                default:
                    Gbl.Break();
                    break;
            }
        }

        private void SpeakCore(string text, Action callback) {
            SpeakCore(text, text, callback);
        }

        private void SpeakCore(string speakText, string dispText, Action callback) {
            if (GblRes2.Is使用新资源方式) {
                SpeakCore_使用新资源方式(speakText, dispText, callback);
            } else {
                ResElm elm;
                // Looks for a sound whose text equals speakText exactly, first among resources of
                // type 围棋题目声音 and then under the ProblemResult prefix.
                elm = GblRes.Enum(
                    p => p.Attr("Type") == "围棋题目声音",
                    i => i.Text == speakText
                ).FirstOrDefault();
                if (elm == null) {
                    elm = GblRes.Enum(
                        p => p.Attr("Prefix") == "ProblemResult",
                        i => i.Text == speakText
                    ).FirstOrDefault();
                }
                // The prompt is shown before any sound starts, even when none is found.
                Page.Prompt(dispText);
                if (elm == null) {
                    Page.Snd.Speak(speakText, callback);
                    return;
                }
                // Rebuilds the "Prefix.Name" key form that SpeakRk also treats as a ResKey.
                ResKey key = ResKey.From(elm.Prefix + "." + elm.Name);
                ResSndItem snd = Page.Snd.LoadRk(key);
                if (snd == null) {
                    // A found element whose sound fails to load still falls back to speaking the
                    // text.
                    Page.Snd.Speak(speakText, callback);
                } else {
                    Page.Snd.SpeakItem(snd, callback);
                }
            }            
        }

        private void SpeakCore_使用新资源方式(string speakText, string dispText, Action callback) {
            GblRes2.DataElm elm = GblRes2.ResRoot.ByPath<GblRes2.DataElm>(
                "Prefix/Data[@Text='" + speakText + "']");
            Page.Prompt(dispText);
            if (elm == null) {
                Page.Snd.Speak(speakText, callback);
            } else {
                // The sound is read at once from the element's Rid before it is handed to the
                // speaker.
                SoundItem snd同步方式加载 = GblRes2.ReadSndR8(elm.Rid);
                Page.Snd.Speaker.Play(new ResSndItem { Data = snd同步方式加载 }, callback);
            }
        }

        private void SpeakRk(string text, Action callback) {
            // The text must contain a comma: "Abc.Def,好" gives the key "Abc.Def" and the prompt
            // "好". Without a comma IndexOf returns -1 and Substring throws.
            int idx = text.IndexOf(',');
            string rkOrR8 = text.Substring(0, idx);
            text = text.Substring(idx + 1);
            Page.Prompt(text);
            if (GblRes2.Is使用新资源方式) {
                // A key containing a dot is read as a ResKey, otherwise as a Res8.
                SoundItem snd =
                    rkOrR8.Contains(".") ?
                        GblRes2.ReadSnd((ResKey)rkOrR8)
                    :
                        GblRes2.ReadSndR8((Res8)rkOrR8);

                Page.Snd.Speaker.Play(new ResSndItem { Data = snd }, callback);
            } else {
                ResSndItem snd =
                    rkOrR8.Contains(".") ?
                        Page.Snd.LoadRk((ResKey)rkOrR8)
                    :
                        Page.Snd.LoadR8((Res8)rkOrR8);
                if (snd == null) {
                    Page.Snd.Speak(text, callback);
                } else {
                    Page.Snd.SpeakItem(snd, callback);
                }
            }            
        }

        /// <summary>
        /// Parses the same "key,display" text as SpeakRk and adds (允许劫) to the prompt only. It
        /// always uses the Page.Snd loaders, whichever resource mode is set.
        /// </summary>
        private void SpeakRk允许劫(string text, Action callback) {
            int idx = text.IndexOf(',');
            string rk = text.Substring(0, idx);
            text = text.Substring(idx + 1);
            Page.Prompt(text + "(允许劫)");
            ResSndItem snd =
                rk.Contains(".") ?
                    Page.Snd.LoadRk((ResKey)rk)
                :
                    Page.Snd.LoadR8((Res8)rk);
            if (snd == null) {
                Page.Snd.Speak(text, callback);
            } else {
                Page.Snd.SpeakItem(snd, callback);
            }
        }

    }
}
