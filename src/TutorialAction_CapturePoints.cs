/*
 * Tutorial step that, for each configured entry, finds the capture points with a matching unique
 * name and can unlock them, set their capture progress and owner, and change their capture speeds.
 */
using UnityEngine;

public class TutorialAction_CapturePoints : TutorialAction {
	[System.Serializable]
	public class CPAction{
		public string CPUniqueName;
		public bool unlock;
		public bool setPercent;
		public float percent;
		public int whoCaptureThisPercent;
		public bool setPlayerCapturingSpeed;
		public float playerCapturingSpeed;
		public bool setMaxCapturingSpeed;
		public float maxCapturingSpeed;
	}

	public CPAction[] points;

	public override void StartAction() {
		foreach (var item in points) {
			// No break after a match, so every point sharing the name receives the same changes.
			foreach (var p in CapturePoint.allPoints) {
				if(p.uniqueName == item.CPUniqueName){
					if(item.unlock){
						// Unlocks the point with its own key.
						p.Unlock(p.unlockKey);
					}

					if(item.setPercent){
						// A percent of 100 or more completes the capture through TutorCaptureBy. A
						// lower value is written directly; for example 40 with team 1 sets
						// capturedPercent to 40 and both the progress and intended-capturer fields
						// to 1.
						if(item.percent >= 100){
							p.TutorCaptureBy(item.whoCaptureThisPercent);
						}else{
							p.capturedPercent = item.percent;
							p.whosCurrentProgress = item.whoCaptureThisPercent;
							p.whoShouldCapture = item.whoCaptureThisPercent;
						}
					}

					if(item.setPlayerCapturingSpeed){
						p.playerCaptureSpeed = item.playerCapturingSpeed;
					}

					if(item.setMaxCapturingSpeed){
						p.maxCaptureSpeed = item.maxCapturingSpeed;
					}
				}
			}
		}
	}
}
