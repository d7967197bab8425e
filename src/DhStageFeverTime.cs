/*
 * Empty DhBaseObject component that adds no behavior.
 */
namespace Zensator.DinoHatchery
{
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.UI;

    public class DhStageFeverTime : DhBaseObject
    {
        public void Awake()
        {
        }
    }
}
