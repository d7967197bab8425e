/*
 * Ranking list row: InitItem writes rank, id and score into three Text fields, with numbers
 * formatted by their default ToString.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zensator.DinoHatchery
{
    public class DhListItem_Rank : JListItem_base
    {
        public Text Rank;
        public Text ID;
        public Text Score;

        public void InitItem(int rank, string id, int score)
        {
            Rank.text = rank.ToString();
            ID.text = id;
            Score.text = score.ToString();
        }
    }
}
