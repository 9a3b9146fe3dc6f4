// Stand-in for the site's server: serves the pages, scripts and stored files, stores things and files on disk, proxies images.
'use strict';
const http = require('http');
const fs = require('fs');
const path = require('path');

const REPO = path.resolve(__dirname, '..');
const PORT = Number(process.env.PORT || 8080);
const DATA_DIR = path.resolve(process.env.DATA_DIR || path.join(REPO, 'db'));
const MAX_BODY = Number(process.env.MAX_BODY || 8 * 1024 * 1024);
const THINGS = path.join(DATA_DIR, 'things.json');
const TYPES = { '.html': 'text/html; charset=utf-8', '.js': 'application/javascript; charset=utf-8',
  '.css': 'text/css; charset=utf-8', '.png': 'image/png', '.gif': 'image/gif', '.jpg': 'image/jpeg',
  '.jpeg': 'image/jpeg', '.json': 'application/json' };

fs.mkdirSync(DATA_DIR, { recursive: true });
let things = fs.existsSync(THINGS) ? JSON.parse(fs.readFileSync(THINGS, 'utf8')) : [];
const saveThings = () => fs.writeFileSync(THINGS, JSON.stringify(things, null, 1));

function send(res, status, body, type) {
  res.writeHead(status, { 'Content-Type': type || 'text/plain; charset=utf-8', 'Cache-Control': 'no-store' });
  res.end(body);
}
const json = (res, obj, status) => send(res, status || 200, JSON.stringify(obj), 'application/json');

// Maps a GET path to a file, or null.
function fileFor(p) {
  let m;
  if (p === '/') return path.join(REPO, 'site/index.html');
  if ((m = /^\/([^/]+\.html)$/.exec(p))) return path.join(REPO, 'site', m[1]);
  if ((m = /^\/img\/(.+)$/.exec(p))) return path.join(REPO, 'site/img', m[1]);
  if (p === '/js/ss.js') return path.join(REPO, 'stubs/ScriptSharp/ss.js');
  if ((m = /^\/js\/([^/]+\.js)$/.exec(p))) return path.join(REPO, 'out', m[1]);
  if (p === '/lib/jquery.js') return path.join(REPO, 'node_modules/jquery/dist/jquery.js');
  if (p === '/lib/jquery-ui.js') return path.join(REPO, 'node_modules/jquery-ui-dist/jquery-ui.js');
  if (p === '/stubs/fb.js') return path.join(REPO, 'stubs/fb.js');
  if ((m = /^\/pnx\/(.+)$/.exec(p))) return path.join(REPO, 'stubs/pnx', m[1]);
  if ((m = /^\/db\/(.+)$/.exec(p))) return path.join(DATA_DIR, m[1]);
  return null;
}

function serveFile(res, p) {
  const file = fileFor(p);
  fs.stat(file || '', (err, st) => {
    if (!file || err || !st.isFile()) return send(res, 404, 'Not found');
    res.writeHead(200, { 'Content-Type': TYPES[path.extname(file).toLowerCase()] || 'application/octet-stream',
      'Content-Length': st.size, 'Cache-Control': 'no-store' });
    fs.createReadStream(file).pipe(res);
  });
}

const posts = {
  '/db/things.list'(res, b) {
    json(res, things.filter(t => t.type === b.type && (b.fileName == null || t.fileName === b.fileName) &&
      (b.ownerId == null || t.ownerId === b.ownerId) && (!b.sharedOnly || t.shared === true)));
  },
  '/db/things.store'(res, b) {
    const old = things.find(t => t.type === b.type && t.fileName === b.fileName);
    const rec = { fileName: b.fileName, ownerId: b.ownerId != null ? b.ownerId : (old ? old.ownerId : null),
      type: b.type, shared: b.shared, utc_modified: Date.now(), thing: b.thing };
    if (old) things[things.indexOf(old)] = rec; else things.push(rec);
    saveThings();
    json(res, { result: true });
  },
  '/db/things.remove'(res, b) {
    things = things.filter(t => t.fileName !== b.fileName);
    saveThings();
    json(res, { result: true });
  },
  '/db/files.store'(res, b) {
    const folder = String(b.folder || ''), name = String(b.fileName || '');
    if (!folder.startsWith('db/') || !name || (folder + '/' + name).includes('..'))
      return json(res, { result: false, error: 'bad folder or file name' }, 400);
    const file = path.resolve(DATA_DIR, folder.slice(3), name);
    if (!file.startsWith(DATA_DIR + path.sep)) return json(res, { result: false, error: 'bad path' }, 400);
    fs.mkdirSync(path.dirname(file), { recursive: true });
    fs.writeFileSync(file, b.base64 ? Buffer.from(String(b.data || ''), 'base64') : String(b.data || ''));
    json(res, { result: true, url: '/' + folder + '/' + name });
  },
  async '/file.getimg.php'(res, b) {
    const u = b.url;
    try {
      const r = await fetch(u);
      const type = r.headers.get('content-type') || '';
      if (!r.ok) return json(res, { result: false, error: 'HTTP ' + r.status, url: u });
      if (!type.startsWith('image/')) return json(res, { result: false, error: 'not an image: ' + type, url: u });
      const bytes = Buffer.from(await r.arrayBuffer());
      json(res, { result: true, image: 'data:' + type + ';base64,' + bytes.toString('base64'), size: bytes.length, url: u });
    } catch (e) {
      json(res, { result: false, error: String((e.cause && e.cause.message) || e.message), url: u });
    }
  }
};

function parseBody(p, text) {
  if (p === '/file.getimg.php') return JSON.parse(new URLSearchParams(text).get('Data') || 'null') || {};
  return JSON.parse(text || '{}') || {};
}

const server = http.createServer((req, res) => {
  let p;
  try { p = decodeURIComponent(req.url.split('?')[0].split('#')[0]) || '/'; } catch (e) { return send(res, 400, 'Bad path'); }
  if (p.includes('..') || p.includes('\0')) return send(res, 400, 'Bad path');
  if (p === '/favicon.ico') return send(res, 204, '');
  if (req.method === 'GET') return serveFile(res, p);
  if (req.method !== 'POST' || !posts[p]) return send(res, 404, 'Not found');
  const chunks = [];
  let size = 0;
  req.on('data', c => { size += c.length; if (size <= MAX_BODY) chunks.push(c); });
  req.on('end', async () => {
    if (size > MAX_BODY) return send(res, 413, 'Body too large');
    let body;
    try { body = parseBody(p, Buffer.concat(chunks).toString('utf8')); } catch (e) { return send(res, 400, 'Bad body'); }
    try { await posts[p](res, body); } catch (e) { if (!res.headersSent) json(res, { result: false, error: e.message }, 500); }
  });
});

server.listen(PORT, '127.0.0.1', () => console.log('listening on http://127.0.0.1:' + server.address().port + '/'));
