/*
 * Fills the profile panel's text fields. Guests get fixed literal texts and an early return.
 * Everyone else gets values from DhNetDataCenter.User, with Korean suffixes appended to the grade
 * and number fields, while the score and level strings are copied as they are.
 */
using Zensator.DinoHatchery;


using UnityEngine;
using UnityEngine.UI;

namespace Zensator.DinoHatchery
{
    public class DhInformation : MonoBehaviour
    {
        public Text SchoolName;
        public Text Grade;              // 학년
        public Text Name;               // 학생이름
        public Text Number;             // 학번
        public Text TeacherName;        // 담임이름
        public Text HighScore;          // 최고점수
        public Text HighLevel;          // 최고도달레벨

        public void Init()
        {
            // The guest check comes first, so User is not read for guests.
            if (DhNetDataCenter.IsGuest)
            {
                SchoolName.text = "J2y초등학교";
                Grade.text = "N학년";               
                Name.text = "김철수";             
                Number.text = "32번";            
                TeacherName.text = "김영희";        
                HighScore.text = "4,400";          
                HighLevel.text = "2-7";         
                return;
            }

            // Grade and Number are joined with their suffixes through string concatenation.
            var user = DhNetDataCenter.User;
            SchoolName.text = user.SchoolName;
            Grade.text = user.Grade + "학년";               // 학년
            Name.text = user.UserName;                      // 학생이름
            Number.text = user.Number + "번";            // 학번
            TeacherName.text = user.TeacherName;        // 담임이름
            HighScore.text = user.HighScore;            // 최고점수
            HighLevel.text = user.HighLevel;            // 최고도달레벨
        }
    }
}
