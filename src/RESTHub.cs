/*
 * RESTHub is a persistent singleton that sends each request to EndPoint + apiName through Unity's
 * WWW and tracks it as a Job. API checks that EndPoint is set and starts the request at once. On
 * each frame, Update advances every job's idle and retry timers. It then sorts finished jobs into
 * done, aborted and timeout queues and drains them; each drained job is removed from jobs, its
 * callback gets the body or a RESTError, and the job is disposed. Error responses with a JSON body
 * become API errors, and fatal ones also trigger App.LogoutAndRestart.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class RESTHub : MonoBehaviour
{
	public delegate void RESTResultCallback(RESTError error, string body, WWW www);

	private class Job
	{
		private enum State { Calling, WaitingRetry, Timeout, Aborted, Done }

		public WWW www;
		public string apiName;
		public WWWForm form;
		public Dictionary<string, string> headers;
		public RESTResultCallback callback;
		private State state;

		private float progress = 0;
		private float idleTime = 0;
		private float waitingRetryTime = 0;
		private int retryCount = 0;

		/// <summary>
		/// Calling again after the first 5-second stall uses up the one allowed retry, so the
		/// second 5-second stall ends in Timeout. A request that makes no progress therefore fails
		/// after about 10 seconds.
		/// </summary>
		private const float IDLE_TIMEOUT = 5;
		private const float WAITINGRETRY_TIMEOUT = 3;
		private const int RETRY_QUOTA = 1;

		public bool IsDone { get { return state == State.Done; } }
		public bool IsTimeout { get { return state == State.Timeout; } }
		public bool IsAborted { get { return state == State.Aborted; } }
		private bool Retryable { get { return retryCount < RETRY_QUOTA; } }

		public void Abort()
		{
			state = State.Aborted;
		}

		/// <summary>
		/// InvokeWWW disposes the previous WWW before starting the new one, then the idle timer and
		/// progress are reset.
		/// </summary>
		private void Retry()
		{
			if(retryCount < RETRY_QUOTA)
			{
				InvokeWWW();
				idleTime = 0;
				progress = 0;
				retryCount++;
			}
			else
			{
				// After a timeout, www is null, and ProcessJobs passes null body and null www to
				// the callback.
				state = State.Timeout;
				www.Dispose();
				www = null;
			}
		}

		private void InvokeWWW()
		{
			if(www != null)
			{
				www.Dispose();
				www = null;
			}

			// With no form, the postData is null and the request is a GET, with or without
			// headers; with headers, a form is sent as raw form.data.
			if(form == null)
			{
				if(headers == null)
				{
					www = new WWW(EndPoint + apiName);	
				}
				else
				{
					www = new WWW(EndPoint + apiName, null, headers);	
				}
			}
			else
			{
				if(headers == null)
				{
					www = new WWW(EndPoint + apiName, form);					
				}
				else
				{
					www = new WWW(EndPoint + apiName, form.data, headers);					
				}
			}

			state = State.Calling;
		}

		public void Update()
		{
			// Idle time accrues in every state; it is reset by progress gains while Calling and
			// when the request is reissued.
			idleTime += Time.smoothDeltaTime;

			if(state == State.Calling)
			{
				if(www.isDone)
				{
					state = State.Done;
				}
				else
				{
					// Only a rise in progress resets the idle timer; a stalled value lets it keep
					// growing.
					if(progress < www.progress)
					{
						idleTime = 0;
						progress = www.progress;
					}

					if(idleTime >= IDLE_TIMEOUT)
					{
						Retry();
					}
				}
			}
			else if(state == State.WaitingRetry)
			{
				waitingRetryTime += Time.smoothDeltaTime;

				if(waitingRetryTime >= WAITINGRETRY_TIMEOUT)
				{
					Retry();
				}
			}
		}

		/// <summary>
		/// The request starts as soon as the job is created.
		/// </summary>
		public static Job Create(string apiName, WWWForm form, Dictionary<string, string> headers, RESTResultCallback callback)
		{
			Job job = new Job();
			job.apiName = apiName;
			job.form = form;
			job.headers = headers;
			job.callback = callback;
			job.InvokeWWW();
			return job;
		}

		/// <summary>
		/// Clearing callback keeps a disposed job from reporting again.
		/// </summary>
		public void Dispose()
		{
			callback = null;
			if(www != null)
			{
				www.Dispose();
				www = null;
			}
		}
	}

	/// <summary>
	/// Mirrors the JSON error body that JsonUtility fills in when a request fails.
	/// </summary>
	[Serializable]
	private class ResponseScrape
	{
		public bool ok;
		public int statusCode;
		public string error;
		public int errorCode;
		public string message;
		public bool verbose;
		public bool fatal;
	}

	public class RESTError
	{
		public string errorMessage;
		public bool systemError;
		public RESTErrorCode systemErrorCode;
		public bool apiError;
		public int apiErrorCode;
		public bool applicationError;
		public int applicationErrorCode;
		public bool verbose;
		public bool fatal;

		/// <summary>
		/// Marks errors found locally rather than returned by the server; code defaults to 0.
		/// </summary>
		public static RESTError ApplicationError(string message, int code = 0)
		{
			return new RESTError
				{
					errorMessage = message,
					applicationError = true,
					applicationErrorCode = code
				};
		}
	}

	private static RESTHub _instance;
	private List<Job> jobs = new List<Job>(); 
	private Queue<Job> doneJobs = new Queue<Job>();
	private Queue<Job> timeoutJobs = new Queue<Job>();
	private Queue<Job> abortedJobs = new Queue<Job>();

	public static string EndPoint { get; set; }
	/// <summary>
	/// Created on first use and kept across scene loads.
	/// </summary>
	public static RESTHub Instance
	{
		get
		{
			if(_instance == null)
			{
				GameObject go = new GameObject("RESTHub");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<RESTHub>();
			}
			return _instance;
		}
	}

	public static void API(string apiName, WWWForm form, Dictionary<string, string> headers, RESTResultCallback callback)
	{
		Instance._api(apiName, form, headers, callback);
	}
	private void _api(string apiName, WWWForm form, Dictionary<string, string> headers, RESTResultCallback callback)
	{
		// EndPoint must be set first (App.Init does this); a null or empty value throws here.
		if(string.IsNullOrEmpty(EndPoint))
		{
			throw new InvalidOperationException("api endpoint was not set");
		}

		jobs.Add(Job.Create(apiName, form, headers, callback));
	}

	public static void AbortAll()
	{
		Instance._abortAll();
	}
	/// <summary>
	/// Abort only marks each job; its Aborted callback runs on the next ProcessJobs, not inside
	/// AbortAll.
	/// </summary>
	private void _abortAll()
	{
		for(int i = 0 ; i < jobs.Count ; i++)
		{
			jobs[i].Abort();
		}
	}

	// Update is called once per frame
	void Update()
	{
		ProcessJobs();
	}

	private void ProcessJobs()
	{
		// update each job
		for(int i = 0 ; i < jobs.Count ; i++)
		{
			jobs[i].Update();
		}

		// sort jobs by status
		for(int i = 0 ; i < jobs.Count ; i++)
		{
			// The states are exclusive, so each job goes to at most one queue; jobs still Calling
			// stay in jobs.
			if(jobs[i].IsDone)
			{
				doneJobs.Enqueue(jobs[i]);
			}
			else if(jobs[i].IsAborted)
			{
				abortedJobs.Enqueue(jobs[i]);
			}
			else if(jobs[i].IsTimeout)
			{
				timeoutJobs.Enqueue(jobs[i]);
			}
		}

		// process done jobs
		while(doneJobs.Count > 0)
		{
			Job job = doneJobs.Dequeue();

			// The job leaves jobs before its callback runs, and the drain loops do not iterate
			// jobs, so a callback can safely start new requests.
			jobs.Remove(job);

			// A non-null error means the request failed. For example, a body of
			// {"errorCode":12,"message":"x","fatal":true} gives an API error with code 12 and then
			// a logout; a body that does not parse as JSON gives an Unreachable system error
			// instead.
			if(job.www.error != null)
			{
				try
				{
					ResponseScrape scrape = JsonUtility.FromJson<ResponseScrape>(job.www.text);
					Debug.Log(job.apiName + " [Error "+scrape.errorCode+"] : " + job.www.text);
					job.callback(new RESTError{apiError = true, apiErrorCode = scrape.errorCode, errorMessage = scrape.message, verbose = scrape.verbose, fatal = scrape.fatal}, job.www.text, job.www);
					if(scrape.fatal)
					{
						// LogoutAndRestart clears the cache now, but the restart itself happens on
						// a later frame.
						App.LogoutAndRestart();
					}
				}
				catch
				{
					Debug.Log(job.apiName + " Parse Error = " + job.www.error + "\n" + job.www.text);
					job.callback(new RESTError{systemError = true, systemErrorCode = RESTErrorCode.Unreachable, errorMessage = job.www.error}, job.www.text, job.www);
				}
			}
			else
			{
				Debug.Log(job.apiName + " result = " + job.www.text);
				job.callback(null, job.www.text, job.www);
			}

			// immediately dispose
			job.Dispose();
			job = null;
		}

		// process timeout jobs
		while(timeoutJobs.Count > 0)
		{
			Job job = timeoutJobs.Dequeue();

			jobs.Remove(job);

			// Timeout callbacks get neither a body nor a WWW, since Retry already disposed it.
			job.callback(new RESTError{systemError = true, systemErrorCode = RESTErrorCode.Timeout, errorMessage = "timeout"}, null, null);

			// immediately dispose
			job.Dispose();
			job = null;
		}

		// process aborted jobs
		while(abortedJobs.Count > 0)
		{
			Job job = abortedJobs.Dequeue();

			jobs.Remove(job);

			job.callback(new RESTError{systemError = true, systemErrorCode = RESTErrorCode.Aborted, errorMessage = "aborted"}, null, null);

			// immediately dispose
			job.Dispose();
			job = null;
		}
	}
}
