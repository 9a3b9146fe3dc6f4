// Test helpers: the site's server on a free loopback port with its own data folder, and Chromium users.
const { spawn } = require('node:child_process');
const fs = require('node:fs');
const os = require('node:os');
const path = require('node:path');
const { chromium } = require('playwright-core');

async function startSite() {
  const dataDir = fs.mkdtempSync(path.join(os.tmpdir(), 'grid-'));
  const server = spawn(process.execPath, [path.join(__dirname, '../stubs/server.js')],
    { env: { ...process.env, PORT: '0', DATA_DIR: dataDir }, stdio: ['ignore', 'pipe', 'inherit'] });
  const url = await new Promise((resolve, reject) => {
    server.stdout.on('data', d => { const m = /http:\/\/[\d.:]+\//.exec(String(d)); if (m) resolve(m[0]); });
    server.on('exit', reject);
  });
  const browser = await chromium.launch({ executablePath: '/usr/bin/chromium',
    args: ['--no-sandbox', '--disable-gpu', '--disable-background-networking', '--disable-component-update'] });
  const errors = [];
  return {
    url, dataDir, errors,
    // A new browser user; Facebook's login prompt is answered with the name given.
    async user(name) {
      const context = await browser.newContext({ baseURL: url });
      const page = await context.newPage();
      page.on('dialog', d => d.accept(name));
      page.on('console', m => { if (m.type() === 'error') errors.push(m.text() + ' ' + m.location().url); });
      page.on('pageerror', e => errors.push(String(e)));
      return page;
    },
    async stop() { await browser.close(); server.kill(); }
  };
}
// Starts the site before the file's tests and opens one user's page at path; stops it after them.
function sitePage(path, name) {
  const t = {};
  require('node:test').before(async () => {
    t.site = await startSite();
    t.page = await t.site.user(name);
    await t.page.goto(path);
  });
  require('node:test').after(() => t.site.stop());
  return t;
}
module.exports = { startSite, sitePage };
