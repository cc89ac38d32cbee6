// Backend stand-in for the game's servers (REST core server + socket.io table server in one process), used by the tests and the start.
'use strict';
const http = require('http');
const crypto = require('crypto');
const path = require('path');
const fs = require('fs');
const { Server } = require('socket.io');
const tableServer = require('./table');

// ---- settings: node server.js [--port N] [--host H]
const args = process.argv.slice(2);
const arg = (name, def) => { const i = args.indexOf(name); return i >= 0 && i + 1 < args.length ? args[i + 1] : def; };
const HOST = arg('--host', '127.0.0.1');
const PORT = parseInt(arg('--port', '0'), 10) || 0;
const START_DIAMOND = 1000;
const START_CLUB_CHIP = 100000;

// ---- in-memory state
const db = {
  users: new Map(),      // id -> user
  tokens: new Map(),     // access_token -> user
  clubs: new Map(),      // id -> club
  tables: new Map(),     // tableid -> table
  avatars: new Map(),    // avatar_custom_id -> base64
  receipts: new Set(),   // used iap receipts
  tablekeys: new Map(),  // tablekey -> {userid, tableid}
  keyOf: new Map(),      // userid|tableid -> tablekey
  left: new Set(),       // userid|tableid of sessions given up with 'leave'
  products: JSON.parse(fs.readFileSync(path.join(__dirname, 'products.json'), 'utf8')),
  seq: { user: 100000, club: 500000 },
};

const now = () => Math.floor(Date.now() / 1000);
const rid = (p) => p + crypto.randomBytes(6).toString('hex');
const token = () => crypto.randomBytes(24).toString('hex');
const STATUS = { 400: 'Bad Request', 401: 'Unauthorized', 403: 'Forbidden', 404: 'Not Found', 500: 'Internal Server Error' };

class ApiError extends Error {
  constructor(status, code, message, opts = {}) { super(message); Object.assign(this, { status, code, verbose: !!opts.verbose, fatal: !!opts.fatal }); }
}
const E = {
  bad: (m) => new ApiError(400, 600, m),
  token: () => new ApiError(401, 401, 'invalid access token', { fatal: true }),
  login: () => new ApiError(400, 602, 'wrong email or password', { verbose: true }),
  kicked: () => new ApiError(403, 605, 'kicked from this club'),
  denied: (m) => new ApiError(403, 606, m || 'not allowed'),
  club: () => new ApiError(404, 611, 'club or table does not exist'),
  exists: () => new ApiError(400, 615, 'email already exists', { verbose: true }),
  member: (m) => new ApiError(404, 616, m || 'member not found'),
  short: (m) => new ApiError(400, 620, m || 'not enough chips', { verbose: true }),
};

// ---- users
function findByEmail(email) {
  const e = String(email || '').trim().toLowerCase();
  if (!e) return null;
  for (const u of db.users.values()) if (u.email.toLowerCase() === e) return u;
  return null;
}
function newUser(f) {
  const alt = String(++db.seq.user);
  const u = {
    id: rid('u'), alt_id: alt, email: String(f.email || '').trim(), password: String(f.password || ''),
    display_name: String(f.display_name || '').trim() || 'Player_' + alt, access_token: token(),
    facebook_id: '', avatar_source: '', avatar_custom_id: '', avatar_timestamp: '',
    diamond: START_DIAMOND, gold: 0, parent_id: f.parent_id || '',
  };
  db.users.set(u.id, u); db.tokens.set(u.access_token, u);
  return u;
}
const rootOf = (u) => (u.parent_id && db.users.get(u.parent_id)) || u;
function familyOf(u) {
  const root = rootOf(u);
  return [root, ...[...db.users.values()].filter((x) => x.parent_id === root.id)];
}
const subView = (x) => ({ id: x.id, alt_id: x.alt_id, display_name: x.display_name, facebook_id: x.facebook_id, avatar_source: x.avatar_source, avatar_custom: '', avatar_custom_id: x.avatar_custom_id, avatar_timestamp: x.avatar_timestamp });

// ---- clubs
function getClub(id) {
  let c = db.clubs.get(id);
  if (!c) for (const x of db.clubs.values()) if (x.alt_id === id) { c = x; break; }
  if (!c || c.is_archive) throw E.club();
  return c;
}
function memberOf(c, u) {
  const m = c.members.get(u.id);
  if (m) return m;
  throw c.kicked.has(u.id) ? E.kicked() : E.member('you are not a member of this club');
}
const isAdmin = (m) => m.level === 1 || m.level === 2;
function adminOf(c, u) { const m = memberOf(c, u); if (!isAdmin(m)) throw E.denied('only the club owner may do this'); return m; }
function targetOf(c, id, level) {
  const m = c.members.get(id);
  if (!m || (level && m.level !== level)) throw E.member(level === 4 ? 'agent not found' : 'member not found');
  return m;
}
function chipOf(b) { const n = Number(b.chip); if (!Number.isInteger(n) || n <= 0) throw E.bad('chip must be a positive integer'); return n; }
const alive = (t) => !t.archived && !(t.starttime > 0 && t.starttime + t.duration <= now());

function memberView(c, m) {
  const u = db.users.get(m.id);
  let buyin = 0, wla = 0; const tables = [];
  for (const [tid, s] of m.tstats) {
    const t = db.tables.get(tid);
    if (t && alive(t)) tables.push({ buyin: s.buyin, winlossamount: s.wl }); else { buyin += s.buyin; wla += s.wl; }
  }
  return {
    id: m.id, alt_id: u.alt_id, parent_agent_id: m.parent_agent_id || '', display_name: u.display_name, join_date: m.join_date,
    chip: m.chip, club_chip: m.club_chip, level: m.level, stat: { rake: m.rake, hand: m.hand, buyin, winlossamount: wla, tables },
    facebook_id: u.facebook_id, avatar_source: u.avatar_source, avatar_custom_id: u.avatar_custom_id, avatar_builtin_id: '', avatar_timestamp: u.avatar_timestamp,
  };
}
function pendingView(id, date) {
  return memberView({}, { id, level: 0, chip: 0, club_chip: 0, parent_agent_id: '', join_date: date, rake: 0, hand: 0, tstats: new Map() });
}
function clubView(c, u) {
  const m = u && c.members.get(u.id);
  return {
    id: c.id, alt_id: c.alt_id, owner_id: c.owner_id, user_level: m ? m.level : 0, display_name: c.display_name, notice: c.notice,
    is_archive: c.is_archive, avatar_source: c.avatar_source, avatar_custom: '', avatar_custom_id: c.avatar_custom_id, avatar_timestamp: c.avatar_timestamp,
    member_count: c.members.size, owner_display_name: db.users.get(c.owner_id).display_name, level: 1, chip: c.chip,
    stat: { ...c.stat }, pending_members: m && isAdmin(m) ? [...c.pending].map(([id, d]) => pendingView(id, d)) : [],
  };
}
function addMember(c, uid, level) {
  const m = { id: uid, level, chip: 0, club_chip: 0, parent_agent_id: '', join_date: new Date().toISOString(), rake: 0, hand: 0, tstats: new Map() };
  c.members.set(uid, m);
  return m;
}
function log(c, eventname, actor, target, chip, agentId) {
  c.logs.unshift({
    id: rid('tl'), club_id: c.id, received_chip: chip, transferred_chip: chip, tax: 0, eventname,
    user_id: actor.id, user_name: actor.display_name, member_id: target.id, member_name: db.users.get(target.id).display_name,
    created: new Date().toISOString(), agent_id: agentId || '',
  });
}

// ---- tables and sessions
function tableView(t) {
  return { tableid: t.tableid, duration: t.duration, starttime: t.starttime, settings: t.settings, realtimedata: tables.realtime(t.tableid) };
}
function sessionsOf(u) {
  const out = [];
  for (const t of db.tables.values()) {
    if (!alive(t)) continue;
    const k = u.id + '|' + t.tableid;
    if (tables.isSeated(u.id, t.tableid) || (db.keyOf.has(k) && !db.left.has(k))) out.push({ tableid: t.tableid, groupid: t.club_id, settings: t.settings });
  }
  return out;
}

// ---- the complete 'me' that every MeResponseBase answer carries
function meOf(u) {
  const clubs = [], pending = [];
  for (const c of db.clubs.values()) {
    if (c.is_archive) continue;
    if (c.members.has(u.id)) clubs.push(clubView(c, u)); else if (c.pending.has(u.id)) pending.push(clubView(c, u));
  }
  return {
    id: u.id, alt_id: u.alt_id, facebook_id: u.facebook_id, avatar_source: u.avatar_source, avatar_custom: '', avatar_custom_id: u.avatar_custom_id,
    avatar_timestamp: u.avatar_timestamp, display_name: u.display_name, email: u.email, access_token: u.access_token,
    diamond: u.diamond, gold: u.gold, clubs, pending_clubs: pending, accounts: familyOf(u).filter((x) => x !== u).map(subView),
  };
}
const reply = (u, extra) => ({ ok: true, statusCode: 200, me: meOf(u), sessions: sessionsOf(u), ...extra });
const clubReply = (u, c, extra) => reply(u, { club_id: c.id, club: clubView(c, u), ...extra });

// ---- routes
const routes = [];
function route(method, pattern, auth, fn) {
  const keys = [];
  const re = new RegExp('^' + pattern.replace(/:(\w+)/g, (_, k) => { keys.push(k); return '([^/]+)'; }) + '/?$');
  routes.push({ method, re, keys, auth, fn });
}

// #1 login
route('POST', '/auth/login', false, ({ body }) => {
  const u = findByEmail(body.email);
  if (!u || !body.password || u.password !== String(body.password)) throw E.login();
  return reply(u);
});
// #2 facebook login: nothing here can check a Facebook token, so every call is refused
route('POST', '/auth/facebooklogin', false, () => { throw E.denied('facebook tokens cannot be checked here'); });
// #3 signup
route('POST', '/auth/signup', false, ({ body }) => {
  if (!String(body.email || '').trim() || !body.password) throw E.bad('email and password required');
  if (findByEmail(body.email)) throw E.exists();
  return reply(newUser(body));
});
// #4 signup-child: answers with the child as 'me'
route('POST', '/auth/signup-child', true, ({ u, body }) => {
  if (!String(body.display_name || '').trim()) throw E.bad('display_name required');
  const child = newUser({ display_name: body.display_name, parent_id: rootOf(u).id });
  return reply(child);
});
// #5 login-child
route('POST', '/auth/login-child/:child', true, ({ u, params }) => {
  const child = db.users.get(params.child);
  if (!child) throw E.member('account not found');
  if (!familyOf(u).includes(child)) throw E.denied('not one of your accounts');
  return reply(child);
});
// #6 me
route('GET', '/auth/me', true, ({ u }) => reply(u));

// #7 get clubs by ids / alt_ids
route('GET', '/clubs', true, ({ u, query }) => {
  const list = (s) => String(s || '').replace(/[[\]"\s]/g, '').split(',').filter(Boolean);
  const ids = list(query.ids), alts = list(query.alt_ids);
  if (!ids.length && !alts.length) throw E.bad('ids or alt_ids must be provided');
  const found = [...db.clubs.values()].filter((c) => !c.is_archive && (ids.includes(c.id) || alts.includes(c.alt_id)));
  return reply(u, { clubs: found.map((c) => clubView(c, u)) });
});
// #8 create club
route('POST', '/clubs', true, ({ u }) => {
  const alt = String(++db.seq.club);
  const c = {
    id: rid('c'), alt_id: alt, owner_id: u.id, display_name: 'Club ' + alt, notice: '', is_archive: false,
    avatar_source: '', avatar_custom_id: '', avatar_timestamp: '', chip: START_CLUB_CHIP, stat: { game: 0, rake: 0, hand: 0 },
    members: new Map(), pending: new Map(), kicked: new Set(), logs: [], results: [],
  };
  db.clubs.set(c.id, c);
  addMember(c, u.id, 1);
  return clubReply(u, c);
});
// #9 request join (by alt id)
route('POST', '/clubs/:id/request-join', true, ({ u, params }) => {
  const c = getClub(params.id);
  if (!c.members.has(u.id) && !c.pending.has(u.id)) c.pending.set(u.id, new Date().toISOString());
  return reply(u);
});
// #10 respond join
route('POST', '/clubs/:id/response-join', true, ({ u, params, body }) => {
  const c = getClub(params.id); adminOf(c, u);
  const id = body.user_request_id;
  if (!c.pending.has(id)) throw E.member('no such join request');
  c.pending.delete(id);
  let member = null;
  if (body.isAccept === true || body.isAccept === 'true') { c.kicked.delete(id); member = memberView(c, addMember(c, id, 3)); }
  return clubReply(u, c, { member });
});
// #11 kick
route('POST', '/clubs/:id/kick-member', true, ({ u, params, body }) => {
  const c = getClub(params.id); adminOf(c, u);
  const m = targetOf(c, body.member_id);
  if (m.level === 1) throw E.denied('the owner cannot be kicked');
  c.chip += m.club_chip;
  for (const x of c.members.values()) if (x.parent_agent_id === m.id) x.parent_agent_id = '';
  c.members.delete(m.id); c.kicked.add(m.id);
  return clubReply(u, c, { member_id: m.id });
});
// #12 quit
route('POST', '/clubs/:id/quit', true, ({ u, params }) => {
  const c = getClub(params.id); const m = memberOf(c, u);
  if (m.level === 1) throw E.denied('the owner cannot quit; disband the club');
  c.chip += m.club_chip;
  for (const x of c.members.values()) if (x.parent_agent_id === m.id) x.parent_agent_id = '';
  c.members.delete(u.id);
  return reply(u, { club_id: c.id });
});
// #13 archive (disband)
route('POST', '/clubs/:id/archive', true, ({ u, params }) => {
  const c = getClub(params.id);
  if (memberOf(c, u).level !== 1) throw E.denied('only the owner may disband the club');
  c.is_archive = true;
  for (const t of db.tables.values()) if (t.club_id === c.id) { t.archived = true; tables.close(t.tableid); }
  return reply(u, { club_id: c.id });
});
// #14 edit club
route('POST', '/clubs/:id', true, ({ u, params, body }) => {
  const c = getClub(params.id); adminOf(c, u);
  if (String(body.display_name || '').trim()) c.display_name = String(body.display_name).trim();
  if (body.notice !== undefined && body.notice !== null) c.notice = String(body.notice);
  return clubReply(u, c);
});
// #15, #16 avatars
function storeAvatar(target, body) {
  if (!body.avatar || typeof body.avatar !== 'string') throw E.bad('avatar required');
  const id = rid('av');
  db.avatars.set(id, body.avatar);
  Object.assign(target, { avatar_source: 'ct', avatar_custom_id: id, avatar_timestamp: String(Date.now()) });
}
route('POST', '/clubs/:id/avatar', true, ({ u, params, body }) => {
  const c = getClub(params.id); adminOf(c, u);
  storeAvatar(c, body);
  return clubReply(u, c);
});
route('POST', '/me/avatar', true, ({ u, body }) => { storeAvatar(u, body); return reply(u); });
// #33 download avatars (no auth)
route('GET', '/avatar', false, ({ query }) => {
  let ids;
  try { ids = JSON.parse(query.avatar_ids || '[]'); } catch (e) { ids = String(query.avatar_ids || '').replace(/[[\]"]/g, '').split(','); }
  if (!Array.isArray(ids)) ids = [String(ids)];
  const avatar_customs = ids.filter((id) => db.avatars.has(id)).map((id) => ({ id, avatar: db.avatars.get(id) }));
  return { ok: true, statusCode: 200, avatar_customs };
});

// #17 - #22 chip moves
route('POST', '/clubs/:id/transfer-chip', true, ({ u, params, body }) => {
  const c = getClub(params.id); adminOf(c, u);
  const m = targetOf(c, body.member_id), n = chipOf(body);
  if (c.chip < n) throw E.short('not enough chips in the club');
  c.chip -= n; m.chip += n; log(c, 'transfer_chip', u, m, n);
  return clubReply(u, c, { member: memberView(c, m) });
});
route('POST', '/clubs/:id/claim-chip', true, ({ u, params, body }) => {
  const c = getClub(params.id); adminOf(c, u);
  const m = targetOf(c, body.member_id), n = chipOf(body);
  if (m.chip < n) throw E.short('the member has not enough chips');
  m.chip -= n; c.chip += n; log(c, 'claim_chip', u, m, n);
  return clubReply(u, c, { member: memberView(c, m) });
});
route('POST', '/clubs/:id/transfer-agent-chip', true, ({ u, params, body }) => {
  const c = getClub(params.id); adminOf(c, u);
  const a = targetOf(c, body.agent_id, 4), n = chipOf(body);
  if (c.chip < n) throw E.short('not enough chips in the club');
  c.chip -= n; a.club_chip += n; log(c, 'transfer_agent_chip', u, a, n, a.id);
  return clubReply(u, c, { agent: memberView(c, a) });
});
route('POST', '/clubs/:id/claim-agent-chip', true, ({ u, params, body }) => {
  const c = getClub(params.id); adminOf(c, u);
  const a = targetOf(c, body.agent_id, 4), n = chipOf(body);
  if (a.club_chip < n) throw E.short('the agent has not enough chips');
  a.club_chip -= n; c.chip += n; log(c, 'claim_agent_chip', u, a, n, a.id);
  return clubReply(u, c, { agent: memberView(c, a) });
});
function downline(c, u, body) {
  const a = memberOf(c, u);
  if (a.level !== 4) throw E.denied('only an agent may do this');
  const m = targetOf(c, body.member_id);
  if (m.parent_agent_id !== a.id) throw E.denied('not your downline');
  return [a, m, chipOf(body)];
}
route('POST', '/clubs/:id/transfer-downline-chip', true, ({ u, params, body }) => {
  const c = getClub(params.id); const [a, m, n] = downline(c, u, body);
  if (a.club_chip < n) throw E.short('the agent has not enough chips');
  a.club_chip -= n; m.chip += n; log(c, 'transfer_downline_chip', u, m, n, a.id);
  return clubReply(u, c, { agent: memberView(c, a), member: memberView(c, m) });
});
route('POST', '/clubs/:id/claim-downline-chip', true, ({ u, params, body }) => {
  const c = getClub(params.id); const [a, m, n] = downline(c, u, body);
  if (m.chip < n) throw E.short('the member has not enough chips');
  m.chip -= n; a.club_chip += n; log(c, 'claim_downline_chip', u, m, n, a.id);
  return clubReply(u, c, { agent: memberView(c, a), member: memberView(c, m) });
});
// #23 - #26 agents
route('POST', '/clubs/:id/downlines-change', true, ({ u, params, body }) => {
  const c = getClub(params.id); const me = memberOf(c, u);
  const a = targetOf(c, body.agent_id, 4);
  if (!isAdmin(me) && me !== a) throw E.denied();
  const changed = new Map();
  for (const id of body.add_member_ids || []) {
    const m = targetOf(c, id);
    if (m.level !== 3) throw E.denied('only members can be downlines');
    m.parent_agent_id = a.id; changed.set(id, m);
  }
  for (const id of body.rm_member_ids || []) {
    const m = targetOf(c, id);
    if (m.parent_agent_id === a.id) { m.parent_agent_id = ''; changed.set(id, m); }
  }
  return clubReply(u, c, { agent: memberView(c, a), membersDetail: [...changed.values()].map((m) => memberView(c, m)) });
});
route('POST', '/clubs/:id/agent-promote', true, ({ u, params, body }) => {
  const c = getClub(params.id); adminOf(c, u);
  const m = targetOf(c, body.member_id);
  if (m.level !== 3) throw E.denied('only members can become agents');
  m.level = 4; m.parent_agent_id = ''; m.club_chip = 0;
  return clubReply(u, c, { agent: memberView(c, m) });
});
route('POST', '/clubs/:id/agent-degrade', true, ({ u, params, body }) => {
  const c = getClub(params.id); adminOf(c, u);
  const a = targetOf(c, body.agent_id, 4);
  a.level = 3; c.chip += a.club_chip; a.club_chip = 0;
  for (const x of c.members.values()) if (x.parent_agent_id === a.id) x.parent_agent_id = '';
  return clubReply(u, c, { agent: memberView(c, a) });
});
route('GET', '/clubs/:id/agent-detail/:agent', true, ({ u, params }) => {
  const c = getClub(params.id); const me = memberOf(c, u);
  const a = targetOf(c, params.agent, 4);
  if (!isAdmin(me) && me !== a) throw E.denied();
  const downs = new Set([...c.members.values()].filter((x) => x.parent_agent_id === a.id).map((x) => x.id));
  const d = new Date(); const week = Math.floor((Date.UTC(d.getUTCFullYear(), d.getUTCMonth(), d.getUTCDate()) / 1000 - ((d.getUTCDay() + 6) % 7) * 86400));
  const sum = (from, to) => {
    const s = { sumWin: 0, sumRake: 0 };
    for (const r of c.results) if (downs.has(r.id) && r.time >= from && r.time < to) { s.sumWin += r.wl; s.sumRake += r.rake; }
    s.sumWin = Math.round(s.sumWin); return s;
  };
  return clubReply(u, c, { agent: memberView(c, a), agent_detail: { total: sum(0, Infinity), thisWeek: sum(week, Infinity), lastWeek: sum(week - 7 * 86400, week) } });
});
// #27 transfer log, paged
route('POST', '/clubs/:id/transfer-log', true, ({ u, params, body, query }) => {
  const c = getClub(params.id); const me = memberOf(c, u);
  const agent = query.agent_id || '';
  if (!isAdmin(me) && !(me.level === 4 && agent === me.id)) throw E.denied();
  const limit = Math.min(Math.max(parseInt(query.limit, 10) || 10, 1), 100);
  const items = agent ? c.logs.filter((r) => r.agent_id === agent) : c.logs;
  const sk = body.start_key || {};
  let start = 0;
  if (sk.id) { const i = items.findIndex((r) => r.id === sk.id); start = i >= 0 ? i + 1 : items.length; }
  const page = items.slice(start, start + limit);
  const last = page[page.length - 1];
  const more = !!last && start + limit < items.length;
  const group = (r) => (r.eventname.includes('agent') ? 'agentchip' : 'chip');
  const key = more
    ? { created: last.created, id: last.id, clubid_eventgroup: c.id + '_' + group(last), clubid_agentid_eventgroup: last.agent_id ? c.id + '_' + last.agent_id + '_' + group(last) : '', clubid_memberid_eventgroup: c.id + '_' + last.member_id + '_' + group(last), clubid_agentid_agentchip_eventgroup: last.agent_id ? c.id + '_' + last.agent_id + '_agentchip' : '' }
    : { created: '', id: '', clubid_eventgroup: '', clubid_agentid_eventgroup: '', clubid_memberid_eventgroup: '', clubid_agentid_agentchip_eventgroup: '' };
  const view = ({ agent_id, ...r }) => r;
  return reply(u, { club_id: c.id, transfer_log: { items: page.map(view), lastEvaluatedKey: key } });
});
// #28, #29 members
route('GET', '/clubs/:id/members', true, ({ u, params }) => {
  const c = getClub(params.id); memberOf(c, u);
  return reply(u, { club_id: c.id, members: [...c.members.values()].map((m) => memberView(c, m)) });
});
route('GET', '/clubs/:id/members/:member', true, ({ u, params }) => {
  const c = getClub(params.id); memberOf(c, u);
  return reply(u, { club_id: c.id, member: memberView(c, targetOf(c, params.member)) });
});
// #30 - #32 tables
route('GET', '/clubs/:id/tables', true, ({ u, params }) => {
  const c = getClub(params.id); memberOf(c, u);
  const list = [...db.tables.values()].filter((t) => t.club_id === c.id && !t.archived);
  return clubReply(u, c, { tables: list.map(tableView) });
});
route('POST', '/clubs/:id/tables', true, ({ u, params, body }) => {
  const c = getClub(params.id); memberOf(c, u);
  const s = body.settings;
  if (!s || typeof s !== 'object') throw E.bad('settings required');
  if (s.gameplay !== 'ninek' && s.gameplay !== 'pokdeng') throw E.bad('gameplay must be ninek or pokdeng');
  const limit = Number(s.players_limit), duration = Number(s.duration);
  if (!Number.isInteger(limit) || limit < 2 || limit > 9) throw E.bad('players_limit must be 2..9');
  if (!Number.isInteger(duration) || duration <= 0) throw E.bad('duration must be a positive whole number of seconds');
  const t = { tableid: rid('t'), club_id: c.id, settings: s, duration, starttime: 0, archived: false };
  db.tables.set(t.tableid, t);
  return reply(u, { club_id: c.id, table: tableView(t) });
});
route('POST', '/clubs/:id/tables/:table/auth', true, ({ u, params, req }) => {
  const c = getClub(params.id); memberOf(c, u);
  const t = db.tables.get(params.table);
  if (!t || t.archived || t.club_id !== c.id) throw E.club();
  const k = u.id + '|' + t.tableid;
  let tablekey = db.keyOf.get(k);
  if (!tablekey) { tablekey = token(); db.keyOf.set(k, tablekey); db.tablekeys.set(tablekey, { userid: u.id, tableid: t.tableid }); }
  db.left.delete(k);
  // bound to every interface: answer with the address this request came in on
  const ip = /^[0.:]+$/.test(HOST) ? String(req.socket.localAddress || '127.0.0.1').replace(/^::ffff:/, '') : HOST;
  const table_auth = { tablekey, tableid: t.tableid, groupid: c.id, userid: u.id, tableaddress: { ip, port: String(server.address().port), protocol: 'http' }, settings: t.settings };
  return reply(u, { table_auth });
});

// #34 - #37 shop
route('GET', '/shops', true, ({ u }) => reply(u, { shop: db.products.filter((p) => p.is_active) }));
route('POST', '/shops/:strategy', true, ({ u, params, body }) => {
  const p = db.products.find((x) => x.id === body.shop_id && x.is_active);
  if (!p || p.strategy !== params.strategy) throw E.bad('unknown product for ' + params.strategy);
  const cost = p.demand.diamond || 0;
  switch (p.strategy) {
    case 'diamond_to_gold':
    case 'diamond_to_vip':
      if (u.diamond < cost) throw E.short('not enough diamonds');
      u.diamond -= cost;
      if (p.strategy === 'diamond_to_gold') u.gold += p.offer.gold || 0;
      break;
    case 'diamond_to_club_chip': {
      const c = getClub(body.club_id); adminOf(c, u);
      const input = Number(body.input_diamond);
      if (!Number.isInteger(input) || input <= 0 || !cost || input % cost) throw E.bad('input_diamond must be a positive multiple of ' + cost);
      if (u.diamond < input) throw E.short('not enough diamonds');
      u.diamond -= input; c.chip += (input / cost) * (p.offer.chip || 0);
      break;
    }
    case 'iap_to_diamond': {
      // only a receipt in the billing stand-in's form: {"Store":…,"TransactionID":…}
      let r = null;
      try { r = JSON.parse(String(body.iap_receipt)); } catch (e) { /* not a receipt */ }
      if (!r || !r.Store || !r.TransactionID) throw E.bad('iap_receipt must be a store receipt');
      const id = String(r.TransactionID);
      if (db.receipts.has(id)) throw E.bad('receipt already used');
      db.receipts.add(id); u.diamond += p.offer.diamond || 0;
      break;
    }
    default: throw E.bad('unknown strategy');
  }
  return reply(u);
});

// ---- http plumbing
function parseQuery(qs) {
  const q = {};
  const dec = (s) => { try { return decodeURIComponent(s); } catch (e) { return s; } };
  for (const part of (qs || '').split('&')) {
    if (!part) continue;
    const i = part.indexOf('=');
    q[dec(i < 0 ? part : part.slice(0, i))] = i < 0 ? '' : dec(part.slice(i + 1));
  }
  return q;
}
function parseBody(raw, type) {
  if (!raw) return {};
  let json = raw;
  if (!/json/i.test(type || '')) json = new URLSearchParams(raw).get('data');
  if (json === null || json === '') return {};
  try { const b = JSON.parse(json); return b && typeof b === 'object' ? b : {}; } catch (e) { throw E.bad('data is not valid JSON'); }
}
function send(res, status, obj) {
  const body = JSON.stringify(obj);
  res.writeHead(status, { 'content-type': 'application/json; charset=utf-8', 'content-length': Buffer.byteLength(body) });
  res.end(body);
}
function sendError(res, e) {
  const status = e instanceof ApiError ? e.status : 500;
  send(res, status, { ok: false, statusCode: status, error: STATUS[status] || 'Error', errorCode: e instanceof ApiError ? e.code : 500, message: e.message, verbose: !!e.verbose, fatal: !!e.fatal });
}
function handle(req, res) {
  const chunks = [];
  req.on('data', (d) => chunks.push(d));
  req.on('end', () => {
    try {
      const [p, qs] = req.url.split(/\?(.*)/s);
      const pathname = p.replace(/\/{2,}/g, '/');
      const r = routes.find((x) => x.method === req.method && x.re.test(pathname));
      if (!r) throw new ApiError(404, 404, 'no route ' + req.method + ' ' + pathname);
      const m = r.re.exec(pathname);
      const params = {};
      r.keys.forEach((k, i) => { params[k] = decodeURIComponent(m[i + 1]); });
      let u = null;
      if (r.auth) {
        const h = /^bearer\s+(\S+)/i.exec(req.headers.authorization || '');
        u = h && db.tokens.get(h[1]);
        if (!u) throw E.token();
      }
      const body = parseBody(Buffer.concat(chunks).toString('utf8'), req.headers['content-type']);
      send(res, 200, r.fn({ u, body, query: parseQuery(qs), params, req }));
    } catch (e) {
      if (!(e instanceof ApiError)) console.error(e);
      sendError(res, e);
    }
  });
}

// ---- one process, one port: REST and socket.io
const server = http.createServer(handle);
const io = new Server(server, { allowEIO3: true, cors: { origin: '*' } });
const tables = tableServer(io, db, {
  isOwner: (clubid, uid) => { const c = db.clubs.get(clubid); return !!c && c.owner_id === uid; },
  onStart(tableid) {
    const t = db.tables.get(tableid);
    if (t && t.starttime === 0) { t.starttime = now(); const c = db.clubs.get(t.club_id); if (c) c.stat.game++; }
  },
  onBuyin(uid, tableid, amount) {
    const t = db.tables.get(tableid); const c = t && db.clubs.get(t.club_id); const m = c && c.members.get(uid);
    if (!m) return;
    const s = m.tstats.get(tableid) || { buyin: 0, wl: 0 };
    s.buyin += amount; m.tstats.set(tableid, s);
  },
  onHand(tableid, recs) {
    const t = db.tables.get(tableid); const c = t && db.clubs.get(t.club_id);
    if (!c) return;
    c.stat.hand++;
    for (const r of recs) {
      c.stat.rake += r.rake;
      c.results.push({ id: r.id, wl: r.wl, rake: r.rake, time: now() });
      const m = c.members.get(r.id);
      if (!m) continue;
      const s = m.tstats.get(tableid) || { buyin: 0, wl: 0 };
      s.wl += r.wl; m.tstats.set(tableid, s); m.hand++; m.rake += r.rake;
    }
  },
  onLeave: (uid, tableid) => db.left.add(uid + '|' + tableid),
  onDisband(tableid) { const t = db.tables.get(tableid); if (t) t.archived = true; },
});
server.listen(PORT, HOST, () => process.stdout.write('LISTENING ' + server.address().port + '\n'));
