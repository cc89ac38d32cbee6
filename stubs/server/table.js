// Backend stand-in for the game's servers: the socket.io table server part (one state per table), used by the tests and the start.
'use strict';
const crypto = require('crypto');

const now = () => Math.floor(Date.now() / 1000);
const PAUSE = 5;      // seconds between the end of a hand and the next deal
const IDLE = 60;      // frt step while a started table waits for players
const HISTORY = 20;   // hands answered by gethistories

class GameError extends Error { constructor(code, message) { super(message); this.code = code; } }
const fail = (code, message) => { throw new GameError(code, message); };
const NO_ERROR = { code: 0, message: '', fatal: false, verbose: false };

// 0..51 = (rank-2)*4 + suit; ace 1, 2..9 face value, 10/J/Q/K 0
const cardScore = (c) => { const r = Math.floor(c / 4) + 2; return r === 14 ? 1 : r <= 9 ? r : 0; };
const handScore = (cards) => cards.reduce((a, c) => a + cardScore(c), 0) % 10;
function shuffled() {
  const d = [...Array(52).keys()];
  for (let i = d.length - 1; i > 0; i--) { const j = crypto.randomInt(i + 1); [d[i], d[j]] = [d[j], d[i]]; }
  return d;
}
// GambitCrypto: key = ascii of the first 16 lowercase hex chars of sha256(tablekey); AES-128-CBC, zero padding
function encrypt(cards, tablekey) {
  const key = Buffer.from(crypto.createHash('sha256').update(String(tablekey), 'utf8').digest('hex').slice(0, 16), 'ascii');
  const iv = crypto.randomBytes(16);
  const plain = Buffer.alloc(Math.max(16, Math.ceil(cards.length / 16) * 16));
  cards.forEach((c, i) => { plain[i] = c; });
  const cipher = crypto.createCipheriv('aes-128-cbc', key, iv);
  cipher.setAutoPadding(false);
  return { ec: Buffer.concat([cipher.update(plain), cipher.final()]).toString('base64'), iv: iv.toString('base64') };
}
const action = (name, params = [], hints = {}) => ({
  name, p: params.map(([n, type]) => ({ name: n, type })),
  h: Object.entries(hints).map(([n, v]) => ({ name: n, type: 'integer', val: String(Math.max(0, Math.floor(v))) })),
});

module.exports = function tableServer(io, db, hooks) {
  const games = new Map();

  function game(tableid) {
    let g = games.get(tableid);
    if (g) return g;
    const t = db.tables.get(tableid);
    if (!t) return null;
    const s = t.settings || {};
    const pos = (x, d) => Math.max(1, Math.round(Number(x) || d));
    const limit = Math.min(9, Math.max(2, Math.round(Number(s.players_limit) || 2)));
    const ts = now();
    g = {
      id: tableid, clubid: t.club_id, gp: s.gameplay === 'pokdeng' ? 'pokdeng' : 'ninek', limit,
      at: pos(s.action_time, 15), bb: pos(s.blinds_big || s.blinds_small, 1), buyin: pos(s.buyin_min, 100),
      rake: Math.max(0, Number(s.rake) || 0), cap: Math.max(0, Number(s.cap) || 0),
      v: 0, tbst: false, tbex: !!t.archived, gi: 0, ri: 0, srt: ts, frt: ts, seats: new Array(limit).fill(null),
      running: false, turn: -1, pending: new Set(), cb: 0, pot: 0, cont: null, hands: [], sockets: new Set(), joins: 0,
    };
    g.buyinMax = Math.max(g.buyin, Math.round(Number(s.buyin_max) || 0));
    games.set(tableid, g);
    return g;
  }
  const seatOf = (g, uid) => g.seats.find((p) => p && p.id === uid) || null;
  const mustSeat = (g, uid) => seatOf(g, uid) || fail(403, 'you are not seated');
  const inHand = (g) => g.seats.filter((p) => p && p.play);
  const dealerOf = (g) => g.seats.filter(Boolean).sort((a, b) => a.joined - b.joined)[0] || null;
  const topupMax = (g, p) => Math.max(0, g.buyinMax - p.ch - p.tp);

  // ---- hand flow
  function schedule(g) {
    const t0 = now();
    let t = t0;
    for (const p of g.seats) if (p) { p.sl = 0; p.dl = 0; }
    for (let i = 0; i < g.limit; i++) {
      const s = (g.turn + i) % g.limit;
      if (g.pending.has(s)) { const p = g.seats[s]; p.sl = t; p.dl = t + g.at; t += g.at; }
    }
    g.srt = t0; g.frt = t;
  }
  function nextPending(g, from) {
    for (let i = 1; i <= g.limit; i++) { const s = (from + i) % g.limit; if (g.pending.has(s)) return s; }
    return -1;
  }
  function deal(g) {
    const players = g.seats.filter((p) => p && !p.quit && p.ch >= g.bb);
    if (players.length < 2) return false;
    const deck = shuffled();
    g.gi++; g.ri = 1; g.running = true; g.pot = 0; g.cb = 0;
    for (const p of g.seats) if (p) Object.assign(p, { play: false, act: '', win: false, wl: 0, seen: false, cards: [], bet: 0, folded: false, allin: false, ch_p: p.ch });
    for (const p of players) { p.play = true; p.cards = [deck.pop(), deck.pop()]; }
    g.cont = [deck.pop(), deck.pop()];
    g.deck = deck;
    g.pending = new Set(players.map((p) => p.slot));
    // ninek: lowest seat first; pokdeng: the dealer acts last
    const dealer = dealerOf(g);
    g.turn = g.gp === 'pokdeng' && dealer.play ? nextPending(g, dealer.slot) : players[0].slot;
    schedule(g);
    return true;
  }
  function finish(g) {
    const players = inHand(g);
    const live = players.filter((p) => !p.folded);
    const best = Math.max(...live.map((p) => handScore(p.cards)));
    const winners = live.filter((p) => handScore(p.cards) === best);
    let rake = Math.floor((g.pot * g.rake) / 100);
    if (g.cap > 0) rake = Math.min(rake, Math.floor(g.cap * g.bb));
    if (players.length < 2) rake = 0;
    const net = g.pot - rake, share = Math.floor(net / winners.length);
    let rest = net - share * winners.length;
    for (const w of winners) { w.ch += share + (rest > 0 ? 1 : 0); rest--; w.win = true; }
    for (const p of players) p.wl = p.ch - p.ch_p;
    g.hands.push({ gi: g.gi, recs: players.map((p) => ({ id: p.id, c: [...p.cards], camo: p.cards.length, wlam: p.wl })) });
    if (g.hands.length > 100) g.hands.shift();
    hooks.onHand(g.id, players.map((p) => ({ id: p.id, wl: p.wl, rake: p.win ? rake / winners.length : 0 })));
    g.running = false; g.turn = -1; g.pending.clear(); g.pot = 0; g.cb = 0;
    for (const p of g.seats) {
      if (!p) continue;
      p.sl = 0; p.dl = 0;
      if (p.tp) { p.ch += p.tp; p.tp = 0; }
      if (p.quit) g.seats[p.slot] = null;
    }
    g.srt = now(); g.frt = g.srt + PAUSE;
  }
  function progress(g) {
    for (const s of [...g.pending]) { const p = g.seats[s]; if (!p || p.folded || p.allin) g.pending.delete(s); }
    if (inHand(g).filter((p) => !p.folded).length <= 1 || g.pending.size === 0) return finish(g);
    if (!g.pending.has(g.turn)) { g.turn = nextPending(g, g.turn); schedule(g); }
  }
  function play(g, uid, name, prm) {
    const p = seatOf(g, uid);
    if (!p || !g.running || !p.play || p.folded) fail(403, 'you are not in the hand');
    if (g.turn !== p.slot) fail(403, 'not your turn');
    const need = g.cb - p.bet;
    const put = (n) => { p.ch -= n; p.bet += n; g.pot += n; };
    let raised = false;
    if (name === 'fold') p.folded = true;
    else if (name === 'check') { if (need > 0) fail(400, 'cannot check; call ' + need); }
    else if (name === 'call') {
      // pokdeng: call draws the third card (and matches a bet if there is one)
      const draw = g.gp === 'pokdeng' && p.cards.length < 3;
      if (need <= 0 && !draw) fail(400, 'nothing to call');
      if (draw) p.cards.push(g.deck.pop());
      if (need > 0) put(Math.min(need, p.ch));
      if (prm.seen === 1) p.seen = true;
    } else if (name === 'allin') { put(p.ch); raised = p.bet > g.cb; }
    else {
      if (name === 'bet' && g.cb > 0) fail(400, 'there is a bet already; raise');
      if (name === 'raise' && g.cb === 0) fail(400, 'nothing to raise; bet');
      const min = Math.min(name === 'bet' ? g.bb : need + g.bb, p.ch);
      const n = prm.amount;
      if (!Number.isInteger(n) || n < min || n > p.ch) fail(400, 'amount must be ' + min + '..' + p.ch);
      put(n); raised = p.bet > g.cb;
    }
    p.act = name;
    if (p.ch === 0 && !p.folded) p.allin = true;
    g.pending.delete(p.slot);
    if (raised) { g.cb = p.bet; for (const q of inHand(g)) if (q !== p && !q.folded && !q.allin) g.pending.add(q.slot); }
    progress(g);
    return true;
  }
  function unseat(g, p) {
    if (g.running && p.play) {
      p.quit = true;
      if (!p.folded) { p.folded = true; p.act = 'fold'; g.pending.delete(p.slot); progress(g); }
    } else g.seats[p.slot] = null;
  }
  const maybeDeal = (g) => { if (g.tbst && !g.tbex && !g.running && now() >= g.frt) deal(g); };

  const actions = {
    sync: () => false,
    gethistories: () => false,
    sit(g, uid, prm) {
      if (seatOf(g, uid)) fail(400, 'already seated');
      const slot = prm.slot;
      if (!Number.isInteger(slot) || slot < 0 || slot >= g.limit) fail(400, 'slot must be 0..' + (g.limit - 1));
      if (g.seats[slot]) fail(400, 'slot is taken');
      g.seats[slot] = {
        id: uid, slot, joined: ++g.joins, act: '', ch: g.buyin, ch_p: g.buyin, bet: 0, cards: [], play: false, quit: false,
        seen: false, win: false, tp: 0, sl: 0, dl: 0, wl: 0, folded: false, allin: false,
      };
      hooks.onBuyin(uid, g.id, g.buyin);
      maybeDeal(g);
      return true;
    },
    stand(g, uid) { unseat(g, mustSeat(g, uid)); return true; },
    leave(g, uid) { const p = seatOf(g, uid); if (p) unseat(g, p); hooks.onLeave(uid, g.id); return !!p; },
    starttable(g, uid) {
      if (!hooks.isOwner(g.clubid, uid)) fail(403, 'only the club owner can start the table');
      if (g.tbst) fail(400, 'the table is started already');
      if (g.seats.filter((p) => p && p.ch >= g.bb).length < 2) fail(400, 'two seated players are needed');
      g.tbst = true;
      hooks.onStart(g.id);
      deal(g);
      return true;
    },
    fold: (g, uid, prm, name) => play(g, uid, name, prm),
    check: (g, uid, prm, name) => play(g, uid, name, prm),
    call: (g, uid, prm, name) => play(g, uid, name, prm),
    bet: (g, uid, prm, name) => play(g, uid, name, prm),
    raise: (g, uid, prm, name) => play(g, uid, name, prm),
    allin: (g, uid, prm, name) => play(g, uid, name, prm),
    topup(g, uid, prm) {
      const p = mustSeat(g, uid), n = prm.topup_amount, max = topupMax(g, p);
      if (!Number.isInteger(n) || n <= 0 || n > max) fail(400, 'topup_amount must be 1..' + max);
      if (g.running && p.play) p.tp += n; else p.ch += n;
      hooks.onBuyin(uid, g.id, n);
      maybeDeal(g);
      return true;
    },
    seen(g, uid) { const p = seatOf(g, uid); if (!p || p.seen) return false; p.seen = true; return true; },
    stimulate(g) {
      const t = now();
      if (g.running) {
        // every player whose window (as scheduled before this call) has passed is auto-checked or folded
        const due = new Map(g.seats.filter(Boolean).map((p) => [p.slot, p.dl]));
        let acted = false;
        while (g.running) {
          const p = g.seats[g.turn], dl = p ? due.get(p.slot) : 0;
          if (!p || !dl || dl > t) break;
          play(g, p.id, g.cb > p.bet ? 'fold' : 'check', {});
          acted = true;
        }
        return acted;
      }
      if (!g.tbst || g.tbex || t < g.frt) return false;
      if (!deal(g)) { g.srt = t; g.frt = t + IDLE; }
      return true;
    },
    disbandtable(g, uid) {
      if (!hooks.isOwner(g.clubid, uid)) fail(403, 'only the club owner can disband the table');
      g.tbex = true; g.running = false;
      hooks.onDisband(g.id);
      return true;
    },
  };
  function apply(g, uid, name, prm) {
    const fn = Object.prototype.hasOwnProperty.call(actions, name) ? actions[name] : null;
    if (!fn) fail(404, 'unknown action ' + name);
    if (g.tbex && name !== 'leave') return false;
    return fn(g, uid, prm, name);
  }

  // ---- what each recipient sees
  function offered(g, uid, p) {
    const a = [];
    if (g.tbex) return a;
    if (!g.tbst && hooks.isOwner(g.clubid, uid)) a.push(action('starttable'));
    if (!p) { a.push(action('sit', [['slot', 'integer']])); return a; }
    const max = topupMax(g, p);
    a.push(action('topup', [['topup_amount', 'integer']], { amount: Math.min(g.bb, max), amount_max: max }));
    a.push(action('stand'));
    if (g.running && p.play && !p.folded && g.turn === p.slot) {
      const need = g.cb - p.bet;
      a.push(action('fold'));
      if (need <= 0) a.push(action('check'));
      if (need > 0 || (g.gp === 'pokdeng' && p.cards.length < 3)) a.push(action('call', g.gp === 'pokdeng' ? [['seen', 'integer']] : [], { amount: Math.min(Math.max(need, 0), p.ch) }));
      if (p.ch > need) {
        if (g.cb === 0) a.push(action('bet', [['amount', 'integer']], { amount: Math.min(g.bb, p.ch), amount_max: p.ch }));
        else a.push(action('raise', [['amount', 'integer']], { amount: Math.min(need + g.bb, p.ch), amount_max: p.ch }));
      }
      a.push(action('allin'));
    }
    return a;
  }
  function history(hand, uid) {
    const mine = hand.recs.find((r) => r.id === uid);
    return { p: mine || { id: '', c: [], camo: 0, wlam: 0 }, comp: hand.recs.filter((r) => r !== mine) };
  }
  function ownExtras(g, view, p, uid, key, withHs) {
    view.acts = offered(g, uid, p);
    if (p && p.cards.length) Object.assign(view, encrypt(p.cards, key));
    if (g.hands.length) view.h = history(g.hands[g.hands.length - 1], uid);
    if (withHs) view.hs = g.hands.filter((h) => h.recs.some((r) => r.id === uid)).slice(-HISTORY).reverse().map((h) => history(h, uid));
    return view;
  }
  function playerView(g, p, uid, key, withHs, dealer) {
    const v = {
      id: p.id, slot: p.slot, type: g.gp === 'pokdeng' && p === dealer ? 'dealer' : 'player', act: { name: p.act },
      camo: p.cards.length, bets: p.play ? [0, p.bet] : [], ch: p.ch, ch_p: p.ch_p, sl: p.sl, dl: p.dl, quit: p.quit,
      seen: p.seen, win: p.win, tp: { amo: p.tp }, insf: p.ch < g.bb, play: p.play, wl: p.wl,
    };
    if (p.id === uid) return ownExtras(g, v, p, uid, key, withHs);
    // once the hand is settled, the cards of those still in it are shown to the others in the clear
    if (!g.running && p.play && !p.folded) v.c = p.cards;
    return v;
  }
  function visitorView(g, id, uid, key, withHs) {
    const v = {
      id, slot: -1, type: 'player', act: { name: '' }, camo: 0, bets: [], ch: 0, ch_p: 0, sl: 0, dl: 0, quit: false,
      seen: false, win: false, tp: { amo: 0 }, insf: false, play: false, wl: 0,
    };
    return id === uid ? ownExtras(g, v, null, uid, key, withHs) : v;
  }
  const visitors = (g) => [...new Set([...g.sockets].map((s) => s.data.uid))].filter((id) => !seatOf(g, id));
  function payload(g, en, uid, key, e, withHs) {
    const dealer = dealerOf(g);
    return {
      en, e: e || NO_ERROR, ct: now(), srt: g.srt, frt: g.frt, fgd: 0, tbex: g.tbex, gi: g.gi, ri: g.ri, v: g.v,
      gs: {
        gp: g.gp, tbst: g.tbst,
        comp: g.seats.map((p, i) => (p ? playerView(g, p, uid, key, withHs, dealer) : { id: '', slot: i })),
        vis: visitors(g).map((id) => visitorView(g, id, uid, key, withHs)),
        cont: g.cont ? { c: g.cont, m: 1 } : { m: 1 },
        smp: g.running && g.pot > 0 ? [{ val: g.pot }] : [],
      },
    };
  }
  const blank = (en, e) => ({
    en, e, ct: now(), srt: 0, frt: 0, fgd: 0, tbex: false, gi: 0, ri: 0, v: 0,
    gs: { gp: 'ninek', tbst: false, comp: [], vis: [], cont: { m: 0 }, smp: [] },
  });
  const envelope = (p) => JSON.stringify({ h: {}, s: {}, p });
  function devEnvelope(g, socket, en) {
    const { uid, key } = socket.data;
    const acts = g ? offered(g, uid, seatOf(g, uid)) : [];
    return JSON.stringify({ header: {}, signature: {}, payload: {
      eventname: en, actions: acts.map((a) => ({ name: a.name, parameters: a.p })),
      gamestate: { version: g ? g.v : 0, state: g ? payload(g, en, uid, key) : {} },
    } });
  }
  function pushOthers(g, from, en) {
    for (const s of g.sockets) if (s !== from) s.emit('pushstate', envelope(payload(g, en, s.data.uid, s.data.key)));
  }

  // ---- sockets
  function bind(socket, key) {
    const sess = key ? db.tablekeys.get(key) : null;
    const g = sess ? game(sess.tableid) : null;
    socket.data = { key: key || '', uid: sess ? sess.userid : '', g };
    if (!g) return;
    const known = visitors(g).includes(sess.userid) || seatOf(g, sess.userid);
    g.sockets.add(socket);
    // one connection per table key: a newer one (the same player connecting again) drops the older
    for (const s of g.sockets) if (s !== socket && s.data.key === socket.data.key) s.disconnect(true);
    if (!known) { g.v++; pushOthers(g, socket, 'enter'); }
  }
  const paramsOf = (list, intField) => {
    const out = {};
    for (const x of Array.isArray(list) ? list : []) {
      if (!x || !x.name) continue;
      const isInt = x.type === 'integer' || (x.type === undefined && x[intField] !== undefined);
      out[x.name] = isInt ? Number(x[intField]) : x.vals;
    }
    return out;
  };
  function onEmit(socket, event, args) {
    const ack = typeof args[args.length - 1] === 'function' ? args.pop() : null;
    let body = args[0];
    if (typeof body === 'string') { try { body = JSON.parse(body); } catch (e) { body = {}; } }
    if (!body || typeof body !== 'object') body = {};
    if (!socket.data.g && body.h && body.h.t) bind(socket, String(body.h.t));
    const { g, uid } = socket.data;
    const answer = (s) => { if (ack) ack(s); };
    let e = null, changed = false;
    const dev = event === 'getstate' || (body.payload && !body.p);
    if (g && event !== 'getstate') {
      try {
        const prm = dev ? paramsOf(body.payload.parameters, 'value_integer') : paramsOf(body.p && body.p.p, 'vali');
        changed = apply(g, uid, event, prm);
      } catch (x) {
        if (!(x instanceof GameError)) console.error(x);
        e = { code: x.code || 500, message: x.message, fatal: false, verbose: false };
      }
      if (changed) g.v++;
    }
    if (dev) answer(devEnvelope(g, socket, event));
    else if (!g) answer(envelope(blank(event, { code: 401, message: 'unknown tablekey', fatal: true, verbose: false })));
    else answer(envelope(payload(g, event, uid, socket.data.key, e, event === 'gethistories')));
    if (changed) pushOthers(g, socket, event);
  }
  function onConnection(socket) {
    bind(socket, socket.handshake.headers.tablekey || (socket.handshake.auth && socket.handshake.auth.tablekey));
    socket.onAny((event, ...args) => onEmit(socket, event, args));
    socket.on('disconnect', () => {
      const g = socket.data.g;
      if (!g || !g.sockets.delete(socket)) return;
      const uid = socket.data.uid;
      if (!seatOf(g, uid) && ![...g.sockets].some((s) => s.data.uid === uid)) { g.v++; pushOthers(g, null, 'exit'); }
    });
  }
  io.of('/').on('connection', onConnection);
  io.of(/^\/.+$/).on('connection', onConnection); // a client that puts /socket.io/ in its url lands in a namespace of that name

  return {
    realtime(tableid) {
      const g = games.get(tableid), t = db.tables.get(tableid);
      return { gameIndex: g ? g.gi : 0, players_count: g ? g.seats.filter(Boolean).length : 0, players_limit: g ? g.limit : Number(t && t.settings && t.settings.players_limit) || 0 };
    },
    isSeated: (uid, tableid) => { const g = games.get(tableid); return !!g && !!seatOf(g, uid); },
    close(tableid) {
      const g = games.get(tableid);
      if (!g || g.tbex) return;
      g.tbex = true; g.running = false; g.v++;
      pushOthers(g, null, 'disbandtable');
    },
  };
};
