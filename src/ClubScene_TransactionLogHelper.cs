/*
 * Pages through a club's trade records, or one agent's when an agent id is given, adding them to a
 * LoadingQueue ten at a time. Each page received is kept in cacheTransferLogs, so LoadOrRestore
 * can rebuild the list from cache without querying again. TrySeeMore asks for the page after the
 * last cached one using its lastEvaluatedKey. A loading item or a See More item sits last in the
 * queue while a request runs or more pages exist, and _loadingTradeRecords allows one request at a
 * time.
 */
using UnityEngine;
using System.Collections.Generic;

public class ClubScene_TransactionLogHelper
{
	private bool _loadingTradeRecords = false;
	// Counts invalidations; a reply to a request made before the latest one is dropped.
	private int _invalidations = 0;

	public List<API999K.GetTradeRecordsResponse.TransferLogs> cacheTransferLogs = new List<API999K.GetTradeRecordsResponse.TransferLogs>();

	private ClubScene clubScene;
	private GameObject seeMore;
	private GameObject loadingTradeRecords;
	private LoadingQueue loadingQueue;
	private string agent_id;

	public ClubScene_TransactionLogHelper(ClubScene clubScene, GameObject loadingTradeRecords, GameObject seeMore, LoadingQueue loadingQueue, string agent_id = null)
	{
		this.clubScene = clubScene;
		this.loadingTradeRecords = loadingTradeRecords;
		this.seeMore = seeMore;
		this.loadingQueue = loadingQueue;
		this.agent_id = agent_id;
	}

	public void InvalidateTradeRecords()
	{
		cacheTransferLogs.Clear();
		// A reply still in flight is dropped, and clearing the flag lets a new request start.
		_invalidations++;
		_loadingTradeRecords = false;
	}

	private void TryShowSeeMore()
	{
		if (cacheTransferLogs.Count > 0)
		{
			API999K.GetTradeRecordsResponse.TransferLogs transferLogs = cacheTransferLogs[cacheTransferLogs.Count - 1];
			// More pages exist only when the last page returned a key with a non-empty id; a page
			// whose lastEvaluatedKey is null hides See More.
			bool isMore = (transferLogs.lastEvaluatedKey != null && !string.IsNullOrEmpty(transferLogs.lastEvaluatedKey.id));
			seeMore.SetActive(isMore);
			if (isMore)
				loadingQueue.LastItemPosition(seeMore.gameObject);
			loadingQueue.additionalItemOffset = isMore ? 1 : 0;
		}
		else
		{
			seeMore.SetActive(false);
		}
	}

	public void LoadOrRestore()
	{
		if (cacheTransferLogs.Count > 0)
			RestoreTradeRecordItems();
		else
			TryLoadTradeRecords();
	}

	public void TryLoadTradeRecords(API999K.GetTradeRecordsRequest.StartKey startKey = null)
	{
		if (_loadingTradeRecords)
			return;
		_loadingTradeRecords = true;

		loadingTradeRecords.SetActive(true);
		loadingQueue.LastItemPosition(loadingTradeRecords.gameObject);
		loadingQueue.additionalItemOffset = 1;
		seeMore.SetActive(false);
		// The invalidation count is captured now and compared in the callbacks. If
		// InvalidateTradeRecords bumps it, for example from 2 to 3, a reply to this request sees 2
		// against 3 and is ignored.
		int invalidations = _invalidations;
		System.Action<API999K.GetTradeRecordsResponse> success = response => { if (invalidations == _invalidations) GetTradeRecordsSuccess(response); };
		System.Action<RESTHub.RESTError> error = e => { if (invalidations == _invalidations) GetTradeRecordsError(e); };
		if (string.IsNullOrEmpty(agent_id)) {
			clubScene.GetTradeRecords(startKey, 10, success, error);
		} else {
			clubScene.GetTradeRecords(agent_id, startKey, 10, success, error);
		}
	}

	private void GetTradeRecordsSuccess(API999K.GetTradeRecordsResponse response)
	{
		// Only replies to requests made since the last invalidation arrive here.
		cacheTransferLogs.Add(response.transfer_log);
		loadingTradeRecords.SetActive(false);
		if (_loadingTradeRecords)
		{
			_loadingTradeRecords = false;
			AddTradeRecordItems(response.transfer_log.items);
			TryShowSeeMore();
		}
	}

	private void GetTradeRecordsError(RESTHub.RESTError error)
	{
		_loadingTradeRecords = false;
		loadingTradeRecords.SetActive(false);
		loadingQueue.additionalItemOffset = 0;
		// See More comes back so a failed page can be asked for again.
		TryShowSeeMore();
	}

	public void RestoreTradeRecordItems()
	{
		foreach (API999K.GetTradeRecordsResponse.TransferLogs transferLogs in cacheTransferLogs)
			AddTradeRecordItems(transferLogs.items);
		TryShowSeeMore();
	}

	private void AddTradeRecordItems(API999K.GetTradeRecordsResponse.TradeRecord[] trade_records)
	{
		// Records go into the queue by ref, one at a time, in the order the page lists them.
		for (int i = 0; i < trade_records.Length; ++i)
			loadingQueue.Add(ref trade_records[i]);
	}

	public void TrySeeMore()
	{
		if (cacheTransferLogs.Count > 0)
			TryLoadTradeRecords(cacheTransferLogs[cacheTransferLogs.Count - 1].lastEvaluatedKey);
	}
}
