/*
 * Animates a Text that counts up toward either the level score or the profile's hi score while run
 * is set. A loop sound plays only while the count is still below the goal. Clearing run resets the
 * count to zero on the next frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Xml.Serialization;

public class ScoreCounter : MonoBehaviour
{
	public AudioSource loop;
	
	public enum Counter
	{
		Score,
		HiScore
	}
	
	public Counter counter;
	public bool run;
	public double speed = 1000;
	public double max_time = 3;
	
	long current;
	bool isrunning;
	double timerunning;
	
	public void Reset()
	{
		current = 0;
		isrunning = false;
		run = false;
		timerunning = 0.0;
	}
	
	// Use this for initialization
	void Start () {
		Reset();
	}
	
	// Update is called once per frame
	void Update ()
	{
		long goal_score = 0;
		switch( counter )
		{
			case Counter.Score:
				goal_score = game.Instance.level_score;
				break;
			case Counter.HiScore:
				goal_score = ProfileManager.active_profile.hi_score;
				break;
		}
		
		// Reset also clears run and timerunning, so a later restart counts from zero with the full
		// max_time.
		if(!run && isrunning)
		{
			//clear on reset
			Reset();
		}
		
		isrunning = run;
		
		if(isrunning) {			
			
			if(current > goal_score)
			{
				//just in case the goal is reduced
				current = goal_score;
			}
			else
			{
				// The step is the larger of the fixed speed and the rate that reaches the goal by
				// max_time. For example, with 9000 to go, 1 s left and 60 fps, that is 150 per
				// frame against 16 at speed 1000.
				long step = (long)(Time.deltaTime * this.speed);
				double time_remaining = this.max_time - timerunning;
				
				// Once max_time has passed, only the fixed speed applies.
				if(time_remaining > 0.0)
				{
					double speed_so_we_finish_in_expected_time = (goal_score-current) / time_remaining;
					long step_so_we_finish_in_expected_time = (long)(Time.deltaTime * speed_so_we_finish_in_expected_time);
					if(step_so_we_finish_in_expected_time > step)
					{
						step = step_so_we_finish_in_expected_time;
					}
				}
				
				timerunning = timerunning + Time.deltaTime;
				
				long new_curr = current + step;
				
				//prevent overflow past goal score
				if(new_curr > goal_score)
				{
					new_curr = goal_score;
				}
				
				this.current = new_curr;
			}
			
			if(loop != null)
			{
				loop.enabled = (current < goal_score);
			}
		}
		else
		{
			if(loop != null)
			{
				loop.enabled = false;
			}
		}
		
		Text text_comp = gameObject.GetComponent< Text >();
		
		text_comp.text = current.ToString();
	}
}
