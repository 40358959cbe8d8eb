// Stand-in for the game's server: accounts, access tokens, profile, bids and winnings kept in
// memory, and Socket.IO on the same port for the device-forceLogout event.
// Settings: PORT (default 3000; 0 takes a free one), TOKEN_TTL in seconds (default 3600).
const http = require('http');
const crypto = require('crypto');
const { Server } = require('socket.io');

const TOKEN_TTL = Number(process.env.TOKEN_TTL || 3600);
const accounts = new Map(); // acnumber -> account
const tokens = new Map(); // token -> { account, issued }

function issueToken(account) {
  const token = crypto.randomBytes(24).toString('hex');
  tokens.set(token, { account, issued: Date.now() });
  return token;
}

// Gives the session of a token, or [status, message] when it is refused.
function authenticate(token) {
  const session = tokens.get(token);
  if (!session) return [401, 'Invalid token'];
  if (Date.now() - session.issued > TOKEN_TTL * 1000) return [401, 'Access token expired'];
  if (session.account.deleted) return [403, 'Your account is deleted'];
  return session;
}

function register(body) {
  const { mobile, email, password, deviceId } = body;
  if (!mobile || !email || !password || !deviceId) return [400, { message: 'mobile, email, password and deviceId are required' }];
  if ([...accounts.values()].some((a) => a.email === email)) return [409, { success: false, message: 'Email already exists' }];
  let acnumber;
  do acnumber = 'GK' + String(crypto.randomInt(1e8)).padStart(8, '0'); while (accounts.has(acnumber));
  const account = { acnumber, mobile, email, password, deviceId, coins: 1000, pending: { '': 0, lt1: 0 }, deleted: false };
  accounts.set(acnumber, account);
  return [201, { statusCode: 201, status: 1, message: 'Registered', data: { accessToken: issueToken(account) } }];
}

function login(body) {
  const { acnumber, password, deviceId } = body;
  if (!acnumber || !password) return [400, { message: 'acnumber and password are required' }];
  const account = accounts.get(acnumber);
  if (!account) return [404, { message: 'Account not found' }];
  if (account.password !== password) return [200, { statusCode: 200, status: 0, message: 'Invalid password' }];
  if (account.deleted) return [403, { message: 'Your account is deleted' }];
  if (deviceId !== account.deviceId) {
    // Every socket of this account was connected with a token older than the one issued below.
    for (const socket of io.of('/').sockets.values()) {
      if (socket.data.account === account) {
        socket.emit('device-forceLogout', { forceLogout: true, message: 'Your account was logged in on another device' });
      }
    }
    account.deviceId = deviceId;
  }
  return [200, { statusCode: 200, status: 1, message: 'Login successful', data: { accessToken: issueToken(account) } }];
}

function placeBid(account, game, body) {
  const bids = body.bids;
  const valid = (b) => b && Number.isInteger(b.bidNumber) && b.bidNumber >= 0 && b.bidNumber <= 9 && typeof b.amount === 'number' && b.amount > 0;
  if (!Array.isArray(bids) || bids.length === 0 || !bids.every(valid)) return [400, { message: 'Invalid bid' }];
  const total = bids.reduce((sum, b) => sum + b.amount, 0);
  if (total > account.coins) return [400, { message: 'Insufficient coins' }];
  account.coins -= total;
  const winningNumber = crypto.randomInt(10);
  for (const b of bids) if (b.bidNumber === winningNumber) account.pending[game] += 9 * b.amount;
  return [200, { success: true, message: 'Bid placed successfully', data: { coins: account.coins, winningNumber } }];
}

function route(method, path, body, authorization) {
  if (method === 'POST' && path === '/api/users/register') return register(body);
  if (method === 'POST' && path === '/api/users/login') return login(body);

  const session = authenticate((authorization || '').replace(/^Bearer /, ''));
  if (Array.isArray(session)) return [session[0], { message: session[1] }];
  const account = session.account;
  const game = path.startsWith('/lt1/') ? 'lt1' : '';
  const endpoint = path.replace(/^\/lt1\//, '/');

  if (method === 'GET' && path === '/api/users/profile') {
    const { acnumber, email, mobile, coins } = account;
    return [200, { success: true, data: { user: { acnumber, email, mobile, coins } } }];
  }
  if (method === 'DELETE' && path === '/api/users/me') {
    account.deleted = true;
    return [200, { success: true, message: 'Account deleted' }];
  }
  if (method === 'POST' && endpoint === '/api/bid') return placeBid(account, game, body);
  if (method === 'GET' && endpoint === '/api/users/winning-balance') {
    const pendingWinningCoins = account.pending[game];
    return [200, { success: true, message: 'Winning balance', data: { coins: account.coins, pendingWinningCoins, totalBalance: account.coins + pendingWinningCoins } }];
  }
  if (method === 'POST' && endpoint === '/api/users/claim-winnings') {
    account.coins += account.pending[game];
    account.pending[game] = 0;
    return [200, { success: true, message: 'Winnings claimed', data: { coins: account.coins } }];
  }
  return [404, { message: 'Not found' }];
}

const server = http.createServer((req, res) => {
  let raw = '';
  req.on('data', (chunk) => (raw += chunk));
  req.on('end', () => {
    let body = {};
    try {
      body = JSON.parse(raw) || {};
    } catch {}
    const [status, answer] = route(req.method, req.url.split('?')[0], body, req.headers.authorization);
    res.writeHead(status, { 'Content-Type': 'application/json' });
    res.end(JSON.stringify(answer));
  });
});

const io = new Server(server);
io.use((socket, next) => {
  const session = authenticate(socket.handshake.auth && socket.handshake.auth.token);
  if (Array.isArray(session)) return next(new Error(session[1]));
  socket.data.account = session.account;
  next();
});

server.listen(Number(process.env.PORT || 3000), '127.0.0.1', () => {
  console.log('Game server stand-in listening on http://127.0.0.1:' + server.address().port + '/');
});
