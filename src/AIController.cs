/*
 * Interface for AI controllers that are notified when an AI state is left.
 */
#pragma warning disable
public interface AIController {
	void OnLeave(AIState state);
}
