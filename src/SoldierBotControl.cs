using UnityEngine;

/// <summary>
/// Moves a soldier with its NavMeshAgent and keeps its Animator's "Speed" and "Attack" in step.
/// </summary>
public class SoldierBotControl : MonoBehaviour
{
	NavMeshAgent agent;
	Animator anim;

	void Awake()
	{
		agent = GetComponent<NavMeshAgent>();
		anim = GetComponent<Animator>();
	}

	void Update()
	{
		anim.SetFloat("Speed", agent.enabled ? agent.desiredVelocity.magnitude : 0);
	}

	public void Stop()
	{
		if (agent.enabled) agent.Stop();
	}

	public void Run()
	{
		if (agent.enabled) agent.Resume();
		anim.SetFloat("Attack", 0);
	}

	public void RunToNavTarget(Vector3 target)
	{
		if (!agent.enabled) return;
		agent.destination = target;
		Run();
	}

	public void DoAttack()
	{
		anim.SetFloat("Attack", 1);
	}
}
