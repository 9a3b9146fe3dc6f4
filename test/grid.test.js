// The Grid pages in Chromium: new grid, re-edit, my grids, gallery, delete, share, Facebook share.
const test = require('node:test');
const assert = require('node:assert');
const { startSite } = require('./site');

let site;
test.before(async () => { site = await startSite(); });
test.after(() => site.stop());

async function login(page) {
  await page.goto('/new-grid.html');
  await page.click('.NewGridLogin .OkBtn');
  await page.locator('.MuroCanvas').waitFor();
}
// Draws a stroke, saves (naming the grid when asked) and answers "continue editing?" with Done.
async function drawAndSave(page, name) {
  const box = await page.locator('.MuroCanvas').boundingBox();
  await page.mouse.move(box.x + 20, box.y + 20);
  await page.mouse.down();
  await page.mouse.move(box.x + 120, box.y + 80);
  await page.mouse.up();
  await page.click('#NewDoneBtn');
  if (name) {
    await page.fill('#NameYourGrid', name);
    await page.click('.Pop .OkBtn');
  }
  await page.click('.Pop:has-text("continue editing?") .OkBtn');
  await page.waitForURL(/my-grids\.html/);
}
const names = page => page.locator('#MyGridsTable tbody tr td:nth-child(2)').allInnerTexts();

test('new grid: the login gate, then a named grid is stored', async () => {
  const page = await site.user('Alice');
  await page.goto('/new-grid.html');
  await page.click('.NewGridLogin .CancelBtn');
  await page.waitForURL(site.url);
  await login(page);
  assert.ok(await page.locator('#main-wrap').isHidden());
  await drawAndSave(page, 'First');
  assert.deepStrictEqual(await names(page), ['First']);
  const src = await page.locator('#MyGridsTable img.GridImg').getAttribute('src');
  const image = await page.request.get(src);
  assert.strictEqual(image.headers()['content-type'], 'image/png');
});

test('my grids: newest first with image, name, player and date; hover pops the grid; re-edit keeps the name', async () => {
  const page = await site.user('Bob');
  await page.goto('/my-grids.html');
  await page.locator('#MyGrids a[href="new-grid.html"]', { hasText: 'create your first grid' }).waitFor();
  await login(page);
  await drawAndSave(page, 'Older');
  await page.goto('/new-grid.html');
  await page.locator('.MuroCanvas').waitFor();
  await drawAndSave(page, 'Newer');
  assert.deepStrictEqual(await names(page), ['Newer', 'Older']);
  const cells = await page.locator('#MyGridsTable tbody tr').first().locator('td').allInnerTexts();
  assert.strictEqual(cells[2], 'Bob');
  assert.match(cells[3], /\d/);
  await page.hover('#MyGridsTable img.GridImg >> nth=1');
  await page.locator('div.PoppedGrid img').waitFor();

  await page.click('#MyGridsTable tbody tr >> nth=1 >> .GridEditBtn', { force: true });
  await page.waitForURL(/new-grid\.html/);
  await page.locator('.MuroCanvas').waitFor();
  await drawAndSave(page, null);
  assert.deepStrictEqual(await names(page), ['Older', 'Newer']);
});

test('share, gallery and delete: the gallery shows shared grids, owner buttons only on your own', async () => {
  const carol = await site.user('Carol');
  await login(carol);
  await drawAndSave(carol, 'Kept');
  await carol.goto('/new-grid.html');
  await carol.locator('.MuroCanvas').waitFor();
  await drawAndSave(carol, 'Shared');
  const href = await carol.locator('#MyGridsTable tbody tr >> nth=0 >> a.FbShareBtn').getAttribute('href');
  assert.match(href, /facebook\.com\/sharer.*\.png/);
  await carol.click('#MyGridsTable tbody tr >> nth=0 >> .GridShareBtn input', { force: true });
  await carol.waitForTimeout(300);
  await carol.goto('/gallery.html');
  await carol.locator('#Gallery #MyGridsTable').waitFor();
  assert.ok((await names(carol)).includes('Shared'));
  assert.ok(!(await names(carol)).includes('Kept'));
  assert.strictEqual(await carol.locator('#MyGridsTable tr:has-text("Shared") .ListBtnContainer').count(), 1);

  const dave = await site.user('Dave');
  await dave.goto('/gallery.html');
  await dave.locator('#MyGridsTable tr:has-text("Shared")').waitFor();
  assert.strictEqual(await dave.locator('#MyGridsTable .ListBtnContainer').count(), 0);

  await carol.goto('/my-grids.html');
  const del = '#MyGridsTable tr:has-text("Kept") .GridDeleteBtn';
  await carol.click(del, { force: true });
  await carol.click('.Pop:has-text("delete for sure?") .CancelBtn');
  assert.strictEqual(await carol.locator(del).count(), 1);
  await carol.click(del, { force: true });
  await carol.click('.Pop:has-text("delete for sure?") .OkBtn');
  await carol.locator(del).waitFor({ state: 'detached' });
  await carol.reload();
  await carol.locator('#MyGridsTable').waitFor();
  assert.deepStrictEqual(await names(carol), ['Shared']);
});

test('a save the server refuses says so', async () => {
  const page = await site.user('Erin');
  await login(page);
  await page.route('**/db/files.store', route => route.fulfill({ status: 413, body: 'too large' }));
  await page.click('#NewDoneBtn');
  await page.fill('#NameYourGrid', 'Big');
  await page.click('.Pop .OkBtn');
  await page.locator('.Pop', { hasText: 'Unable to save image at this time' }).waitFor();
});

test('no console errors on the pages', () => assert.deepStrictEqual(site.errors.filter(e => !/413/.test(e)), []));
