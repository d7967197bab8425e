/*
 * Gives derived Unity components shortcuts to the DhRoot singleton and its lobby, main-game and
 * stage-quiz members, looked up on every access.
 */
using Zensator.DinoHatchery;
using UnityEngine;

namespace Zensator.DinoHatchery
{
	public class DhBaseObject : MonoBehaviour
	{
		public DhRoot				Root { get { return DhRoot	    .Instance  ; }	}
		public DhScene_Lobby		Scene_Lobby { get { return Root.Scene_Lobby; }	}
		public DhScene_MainGame		Scene_MainGame { get { return Root.Scene_MainGame  ; }	}
		public DhStageQuiz			StageQuiz { get { return Root.StageQuiz  ; }	}
	}
}
